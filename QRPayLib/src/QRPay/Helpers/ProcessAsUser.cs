/*
 * Gets the primary token of the user signed in at the physical console
 * (WTSGetActiveConsoleSessionId, then WTSQueryUserToken) and hands it to CreateProcessAsUser, so
 * the program runs on that user's desktop. WTSQueryUserToken only succeeds for a caller holding
 * the TCB privilege, such as a LocalSystem service. It gives false off Windows NT, when no console
 * token is available, or when creation fails. The token, process and thread handles are closed
 * before returning; the started program keeps running.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace QRPay.Helpers
{
    /// <summary>
    /// Starts a program (its path without ".exe") in the signed-in user's session, as a Windows
    /// service must. Says false where that cannot be done, so the caller starts it itself.
    /// </summary>
    public static class ProcessAsUser
    {
        public static bool Launch(string program)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out IntPtr token))
                return false;
            try
            {
                var file = program + ".exe";
                // cb must hold the structure's size. winsta0\default is the interactive window
                // station's default desktop, where the user can see the window.
                var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                // The application name is given and the command line repeats it in quotes, so a
                // path with spaces stays one argument. Handles are not inherited, there are no
                // creation flags, and the working folder is the program's own. A null environment
                // block makes the child inherit this process's environment, not the user's.
                if (!CreateProcessAsUser(token, file, "\"" + file + "\"", IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, Path.GetDirectoryName(file), ref startup, out PROCESS_INFORMATION info))
                    return false;
                CloseHandle(info.hThread);
                CloseHandle(info.hProcess);
                return true;
            }
            finally
            {
                // Runs on every path after the token was obtained, including a failed
                // CreateProcessAsUser.
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Field order and Unicode layout must match the Win32 STARTUPINFOW structure, since it is
        /// passed by reference to the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
