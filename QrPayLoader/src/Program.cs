/*
 * Updates the installation in place. It stops the Windows service named in settings and waits for
 * it, then kills the app processes. It extracts the highest-numbered zip from the Upload folder
 * over the base directory, then starts the service again and waits until it runs. An error in the
 * zip step is logged and the service is still started; an error stopping or starting the service
 * skips the remaining steps. The process always exits with code 0.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceProcess;
using QrPayLoader.Helper;

namespace QrPayLoader
{
    internal class Program
    {
       static void Main(string[] args)
       {
            Helper.Logger.Log("QrPayLoader start");

            var serviceName = Properties.Settings.Default.ServiceName;
            Helper.Logger.Log("QrPayLoader service: "+ serviceName);
            ServiceController service = new ServiceController(serviceName);

            try
            {
                // A service that is not running is not stopped here, but it is still started at
                // the end.
                if (service.Status == ServiceControllerStatus.Running)
                {
                    Console.WriteLine("Остановка службы...");
                    Helper.Logger.Log("QrPayLoader service stoping ");
                    service.Stop();
                    // WaitForStatus has no timeout here, so the loader blocks until the service
                    // has stopped, before any files are touched.
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                    Helper.Logger.Log("QrPayLoader service stoped");
                }


                try
                {
                    Helper.Logger.Log("QrPayLoader start stoping App");
                    Helper.AppRestarter appRestarter = new Helper.AppRestarter();
                    appRestarter.StopApp();
                    Helper.Logger.Log("QrPayLoader start stoped App");

                    DirectoryInfo directory = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload"));
                    FileInfo[] allFiles = directory.GetFiles("*.zip");
                    var zipFile = "";
                    int maxNumber = 0;
                    foreach (FileInfo file in allFiles)
                    {
                        int fileNumber;
                        // Names that do not parse as an integer count as 0, and maxNumber starts
                        // at 0, so only positive numbers are chosen. Example: 3.zip, 12.zip and
                        // new.zip select 12.zip.
                        int.TryParse(Path.GetFileNameWithoutExtension(file.Name).ToLower(), out fileNumber);
                        if (maxNumber < fileNumber)
                        {
                            maxNumber = fileNumber;
                            zipFile = file.Name;
                        }
                    }

                    var zipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload", zipFile);

                    Helper.Logger.Log("QrPayLoader zipPath:"+ zipPath);
                    var extractPath = AppDomain.CurrentDomain.BaseDirectory;
                    using (FileStream stream = new FileStream(zipPath, FileMode.OpenOrCreate))
                    using (ZipArchive archive = new ZipArchive(stream))
                    {
                        // Calls the overwriting extension, so existing files are replaced and
                        // appsettings.json is left as it is.
                        archive.ExtractToDirectory(extractPath, true);
                    }
                    Helper.Logger.Log("QrPayLoader zipPath archived");
                }
                catch(Exception ex2)
                {
                    Helper.Logger.Log("QrPayLoader error zip", ex2);
                }

                Helper.Logger.Log("QrPayLoader service starting");
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running);
                Helper.Logger.Log("QrPayLoader service started");
            }
            catch(Exception ex)
            {
                Helper.Logger.Log("QrPayLoader error", ex);
            }
            Environment.Exit(0);
        }
    }
}
