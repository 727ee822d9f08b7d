/*
 * Covers the update cycle. AppUpdaterChecker asks a stub update server for its version and
 * downloads a newer package into Upload under the next free number. QrPayLoader, run under Mono in
 * a copied service folder, stops the running service, unpacks the highest-numbered zip over it and
 * starts it again. Helpers read the stub's download counter, write zips, run the loader and kill
 * service processes found through /proc, so the loader test depends on Linux with Mono.
 */
using QRPayLib.Helpers;
using QRPayLib.Services.MulticardService;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace QRPay.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Reads the stub's download counter, used to prove that a repeated check fetched nothing
        /// more.
        /// </summary>
        static int downloads(int port) => (int)Newtonsoft.Json.Linq.JObject.Parse(StubProcess.Http(port).GetStringAsync("stub/downloads").Result)["downloads"];

        [Fact]
        public void A_newer_version_is_fetched_once_into_the_next_numbered_zip_and_the_same_version_is_ignored()
        {
            var updates = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"))).FullName;
            // Upload under the test binaries' folder is reset and seeded with an empty 7.zip, so
            // the download must be named 8.zip, one above the highest number present.
            var upload = Path.Combine(AppContext.BaseDirectory, "Upload");
            if (Directory.Exists(upload))
                Directory.Delete(upload, true);
            Directory.CreateDirectory(upload);
            File.WriteAllText(Path.Combine(upload, "7.zip"), "");
            var current = Assembly.GetEntryAssembly().GetName().Version;
            // The served version is one major above the entry assembly's, e.g. 3.x gives 4.0.0, so
            // the checker must treat it as newer.
            File.WriteAllText(Path.Combine(updates, "version.txt"), new Version(current.Major + 1, 0, 0).ToString());
            File.WriteAllText(Path.Combine(updates, "update.zip"), "zip bytes");
            // Set before the stub starts so that the child process inherits it.
            Environment.SetEnvironmentVariable("QRPAY_UPDATE_DIR", updates);
            using var stand = new StubProcess("update=19106");
            var info = new UpdateInfo { Url = "http://127.0.0.1:19106/", Login = "update", Password = "update", Updater = "no-such-updater.exe" };

            var checker = new AppUpdaterChecker(info);
            checker.Start();
            // The test polls for 8.zip for up to about 5 seconds, since the file can appear after
            // Start has returned.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(upload, "8.zip")); i++)
                Thread.Sleep(100);
            Assert.Equal("zip bytes", File.ReadAllText(Path.Combine(upload, "8.zip")));
            // A second Start on the same checker must not fetch the package again; the download
            // count stays at 1.
            checker.Start();
            Thread.Sleep(1500);
            Assert.Equal(1, downloads(19106));

            // Once the served version equals the current one, a fresh checker downloads nothing,
            // and Upload still holds only 7.zip and 8.zip.
            File.WriteAllText(Path.Combine(updates, "version.txt"), current.ToString());
            new AppUpdaterChecker(info).Start();
            Thread.Sleep(1500);
            Assert.Equal(1, downloads(19106));
            Assert.Equal(new[] { "7.zip", "8.zip" }, Directory.GetFiles(upload).Select(Path.GetFileName).OrderBy(f => f));
            Directory.Delete(upload, true);
        }

        static void zip(string file, params (string name, string text)[] entries)
        {
            using var archive = ZipFile.Open(file, ZipArchiveMode.Create);
            foreach (var (name, text) in entries)
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(text);
        }

        /// <summary>
        /// Runs QrPayLoader.exe from the service folder under Mono and fails if it has not exited
        /// within 60 seconds.
        /// </summary>
        static void runLoader(string folder)
        {
            var loader = Process.Start(new ProcessStartInfo("mono", "QrPayLoader.exe") { WorkingDirectory = folder });
            Assert.True(loader.WaitForExit(60000), "QrPayLoader did not end");
        }

        /// <summary>
        /// Kills every process whose memory map includes this folder's QRPayAll.dll, which finds
        /// the service even after the loader has restarted it outside ServiceProcess; unreadable
        /// /proc entries are skipped.
        /// </summary>
        static void stopService(string folder)
        {
            foreach (var id in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)))
                try { if (File.ReadAllText("/proc/" + id + "/maps").Contains(Path.Combine(folder, "QRPayAll.dll"))) Process.GetProcessById(int.Parse(id)).Kill(); } catch { }
        }

        [Fact]
        public void QrPayLoader_stops_the_service_installs_the_highest_zip_and_starts_it_again()
        {
            using var service = new ServiceProcess(s => { s["QrAppConfig"]["PortListener"] = 19210; s["Plugins"][0]["IsAccess"] = false; });
            var folder = service.Folder;
            // Counts "Main start" lines in the log, one per run of the service, waiting up to
            // about 20 seconds for the expected number.
            void waitForStarts(int count)
            {
                for (int i = 0; i < 100 && Regex.Matches(service.Log, "Main start").Count < count; i++)
                    Thread.Sleep(200);
                Assert.Equal(count, Regex.Matches(service.Log, "Main start").Count);
            }
            try
            {
                service.WaitForLog("Allplugins started");
                var settings = File.ReadAllText(Path.Combine(folder, "appsettings.json"));
                Directory.CreateDirectory(Path.Combine(folder, "Upload"));
                // Zips 2, 10 and 9 check numeric order: 10 must win although "9.zip" sorts after
                // it as text. 10.zip also carries a nested entry, an appsettings.json and an entry
                // that climbs out of the folder.
                zip(Path.Combine(folder, "Upload", "2.zip"), ("new-file.txt", "two"));
                zip(Path.Combine(folder, "Upload", "10.zip"), ("new-file.txt", "ten"), ("App/new.txt", "in a folder"), ("appsettings.json", "{}"), ("../outside-" + Path.GetFileName(folder) + ".txt", "outside"));
                zip(Path.Combine(folder, "Upload", "9.zip"), ("new-file.txt", "nine"));

                runLoader(folder);
                // The loader must have stopped the running service, installed 10.zip's files
                // including the nested one, kept the existing appsettings.json, and written
                // nothing outside the folder.
                Assert.True(service.HasExited, "the running service was not stopped");
                Assert.Equal("ten", File.ReadAllText(Path.Combine(folder, "new-file.txt")));
                Assert.Equal("in a folder", File.ReadAllText(Path.Combine(folder, "App", "new.txt")));
                Assert.Equal(settings, File.ReadAllText(Path.Combine(folder, "appsettings.json")));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "outside-" + Path.GetFileName(folder) + ".txt")));
                service.WaitForLog("QrPayLoader service started");
                // A second "Main start" shows the loader started the service again.
                waitForStarts(2);

                // With the service stopped and an installed file removed, a second loader run must
                // restore the file from 10.zip and start the service a third time.
                stopService(folder);
                File.Delete(Path.Combine(folder, "new-file.txt"));
                runLoader(folder);
                Assert.Equal("ten", File.ReadAllText(Path.Combine(folder, "new-file.txt")));
                waitForStarts(3);
            }
            finally
            {
                // Kills any service the loader started, since ServiceProcess.Dispose kills only
                // the process it started itself.
                stopService(folder);
            }
        }
    }
}
