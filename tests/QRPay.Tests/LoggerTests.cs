/*
 * Checks that Logger, when the current hour's log file is held open exclusively elsewhere, neither
 * blocks nor drops the line but writes it to another file in the same day folder.
 */
using QRPay.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace QRPay.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void A_log_file_held_by_another_writer_moves_the_line_to_the_next_file()
        {
            // This first line is expected to create this hour's file, which FileMode.Open below
            // needs to find.
            Logger.Log("before the hold");
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("ddMMyyyy"));
            var held = Path.Combine(folder, DateTime.Now.Hour + ".txt");
            var text = "while held " + Guid.NewGuid();
            using (new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Wait(5000) fails the test if Log blocks on the locked file instead of moving on.
                Assert.True(Task.Run(() => Logger.Log(text)).Wait(5000));
                Assert.Contains(Directory.GetFiles(folder).Where(f => f != held), f => File.ReadAllText(f).Contains(text));
            }
        }
    }
}
