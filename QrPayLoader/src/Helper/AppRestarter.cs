/*
 * Kills running processes of three fixed executable names; each name is handled in its own try, so
 * a failure with one still lets the next be tried.
 */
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

        private void StopProgram(string fileName)
        {
            try
            {
                var path = getFileFullPath(fileName);
                // Only the lowercased file name without extension is matched, so the folder part
                // of a name such as App\QrCodeWin.exe plays no role.
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path).ToLower());
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }
            catch(Exception ex)
            {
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
