/*
 * Writes timestamped entries to hourly text files under a Logs folder in the application base
 * directory, with one folder per day, and falls back to the console when a write fails. Every Log
 * overload ends in the string overload, which asks getFile for the path to use each time. getFile
 * moves to a numbered file when the hourly one is too large or held open. DeleteOldFolder prunes
 * day folders, and CreateTempFile writes a scratch file; both use a Logs path relative to the
 * working directory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace QRPay.Helpers
{
    public static class Logger
    {
        public static DateTime lastClearDate = DateTime.MinValue;

        public static void Log(string text, bool writeConsole = false)
        {
            try
            {
                // Each entry starts with a line break, so the file begins with an empty line; at
                // 14:05:09 the text "paid" is appended as a line break followed by "14:05:09
                // paid".
                File.AppendAllText(getFile(), Environment.NewLine + DateTime.Now.ToString("HH:mm:ss") + "   " + text);
                if (writeConsole)
                    Console.WriteLine(text);
            }
            catch (Exception ex)
            {
                // Reached when the file cannot be written, including when getFile returned "", so
                // the text and the reason still appear on the console.
                Console.WriteLine(text);
                Console.WriteLine(ex.Message);
            }
        }

        public static void Log(Exception error, bool writeConsole = false)
        {
            Log("", error, writeConsole);
        }

        public static void Log(string message, Exception error, bool writeConsole = false)
        {
            try
            {
                // The result is the message, then the message of each exception down the
                // InnerException chain on its own line, then the stack trace of the outer
                // exception only.
                var log = message;
                if (!string.IsNullOrEmpty(log)) 
                    log += "\n";
                log += getErrorLog(error);
                if (!string.IsNullOrEmpty(error.StackTrace))
                    log += "\n" + error.StackTrace;

                Log(log, writeConsole);
            }
            catch (Exception ex)
            {
                // A null error fails at the StackTrace read, so only that exception's message is
                // logged.
                Log(ex.Message, false);
            }
        }

        private static string getErrorLog(Exception error)
        {
            StringBuilder sb = new StringBuilder();
            while (error != null)
            {
                sb.AppendLine(error.Message);
                error = error.InnerException;
            }
            return sb.ToString();
        }

        private static string getFile()
        {
            try
            {
                // The hour is not zero-padded, so 9 a.m. goes to "9.txt" and 2 p.m. to "14.txt";
                // day folders are named in ddMMyyyy form.
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("ddMMyyyy"), DateTime.Now.Hour + ".txt");
                var finfo = new FileInfo(file);
                // The folder must exist before File.AppendAllText in Log, which does not create
                // directories.
                if (finfo.Directory?.Exists == false)
                    finfo.Directory?.Create();
                // Past 10 MB, or while the file is locked, the name moves to "hour_i.txt" with i
                // counting from 0, e.g. "14_0.txt", then "14_1.txt"; the first name that is
                // missing or not locked is used.
                bool searching = true; int i = 0;
                while (searching)
                {
                    finfo = new FileInfo(file);
                    if (finfo.Exists)
                    {
                        if (finfo.Length > (1024 * 1024 * 10) || IsFileLocked(finfo))
                            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", DateTime.Now.ToString("ddMMyyyy"), DateTime.Now.Hour + "_" + i + ".txt");
                        else if (!IsFileLocked(finfo))
                            searching = false;
                    }
                    else searching = false;
                    i++;
                }
                return file;
            }
            catch (Exception ex)
            {
                // Returns "" on failure, so the write in Log throws and falls back to the console;
                // the failure itself goes to the console too, as logging it would fail again.
                Console.WriteLine(ex.Message);
                return "";
            }
        }

        public static void DeleteOldFolder()
        {
            try
            {
                DateTime today = DateTime.Today;

                // This "Logs" is relative to the current working directory, while getFile builds
                // its path from the application base directory.
                string[] existingDirectories = Directory.GetDirectories("Logs");
                List<string> directoriesToKeep = new List<string>();
                // Keeps today and the 13 days before it, 14 folder names in all.
                for (int i = 0; i < 14; i++)
                {
                    directoriesToKeep.Add(Path.Combine("Logs", today.AddDays(-i).ToString("ddMMyyyy")));
                }
                foreach (var directory in existingDirectories)
                {
                    // The match is an exact string comparison, so it depends on GetDirectories
                    // returning paths with the same "Logs" prefix that Path.Combine builds.
                    if (!directoriesToKeep.Contains(directory))
                    {
                        // Directory.Delete without recursion needs an empty folder, so the files
                        // go first; a folder with subfolders throws, and the catch ends the rest
                        // of the cleanup.
                        foreach (var file in Directory.GetFiles(directory))
                        {
                            File.Delete(file);
                        }
                        Directory.Delete(directory);
                    }
                }

            }
            catch (Exception ex)
            {
                Log(ex.Message, false);
            }
        }
        public static string CreateTempFile(string data)
        {
            try
            {
                // Deleting first leaves only the new data, since AppendAllText would otherwise add
                // it to the old content; on any failure the method returns "".
                string file = Path.Combine("Logs", "temp.txt");
                if (File.Exists(file))
                    File.Delete(file);
                File.AppendAllText(file, data);
                return file;
            }
            catch (Exception ex)
            {
                Log(ex.Message, false);
            }
            return "";
        }
        private static bool IsFileLocked(FileInfo file)
        {
            try
            {
                // FileShare.None fails while any other handle is open, and every IOException,
                // including a missing file, counts as locked.
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist
                return true;
            }

            //file is not locked
            return false;
        }
    }
}
