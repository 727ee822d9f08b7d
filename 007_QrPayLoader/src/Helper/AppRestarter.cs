using System;
using System.Diagnostics;
using System.IO;

namespace QrPayLoader.Helper
{
    public class AppRestarter
    {
        public void StopApp()
        {
            StopProgram("App\\QrCodeWin.exe");
            StopProgram("QRPayAll.exe");
            StopProgram("QrPayPaymentAgg.exe");
        }

        private void StopProgram(string fullPath)
        {
            try
            {
                var path = getFileFullPath(fullPath);
                var workPath = Path.GetDirectoryName(path);
                Process[] proc;
                // Processes are matched by file name only, for example "qrcodewin". The folder
                // part of the path is not used in the match.
                proc = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path).ToLower());
                foreach (Process pr in proc)
                {
                    pr.Kill();
                }
            }
            catch(Exception ex)
            {
                // A failure for one program is only written to the console. StopApp still goes on
                // to the next program.
                Console.WriteLine(ex.Message);
                //не получилось 
            }
        }
        private static string getFileFullPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }
}
