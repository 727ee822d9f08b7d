using QRPay.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace QRPayLib.Helpers
{
    /// <summary>
    /// Ends the other running copies of this program. Under dotnet or mono every program has the
    /// host's process name, so on Linux a process counts only when it has this program's own
    /// assembly file loaded.
    /// </summary>
    public class KillOtherRunningThisApp
    {
        public void Start()
        {
            var current = Process.GetCurrentProcess();
            var program = Assembly.GetEntryAssembly()?.Location;
            foreach (var process in Process.GetProcessesByName(current.ProcessName))
            {
                try
                {
                    if (process.Id != current.Id && isThisProgram(process.Id, program))
                    {
                        Logger.Log("KillOtherRunningThisApp: " + process.Id);
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("KillOtherRunningThisApp", ex);
                }
            }
        }

        private static bool isThisProgram(int processId, string program)
        {
            var maps = "/proc/" + processId + "/maps";
            if (!File.Exists(maps))
                return true;
            return !string.IsNullOrEmpty(program) && File.ReadAllText(maps).Contains(program);
        }
    }
}
