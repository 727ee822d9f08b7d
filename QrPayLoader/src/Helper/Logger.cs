using System;
using System.IO;
using System.Text;

namespace QrPayLoader.Helper
{
    public static class Logger
    {
        public static void Log(string text, bool writeConsole = false)
        {
            try
            {
                // Every write reopens the file chosen by getFile. When writing fails, the text is
                // sent to the console instead.
                File.AppendAllText(getFile(), Environment.NewLine + DateTime.Now.ToString("HH:mm:ss") + "   " + text);
                if (writeConsole)
                {
                    Console.WriteLine(text);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(text);
                Console.WriteLine(ex.Message);
            }
        }
        public static void Log(Exception error, bool writeConsole = false)
        {
            Log("", error, writeConsole);
        }

        /// <summary>
        /// The result is the message, a newline, then one line per exception from the outermost to
        /// the innermost. An empty message gives only the exception lines.
        /// </summary>
        public static void Log(string message, Exception error, bool writeConsole = false)
        {
            try
            {
                string logText = message;
                if (!string.IsNullOrEmpty(logText))
                {
                    logText += "\n";
                }
                logText += getErrorLog(error);

                Log(logText, writeConsole);
            }
            catch (Exception ex)
            {
                Log(ex.Message, false);
            }
        }
        private static string getErrorLog(Exception error)
        {
            StringBuilder builder = new StringBuilder();
            // The loop stops at the innermost exception, whose message is added once after it.
            while (error.InnerException != null)
            {
                builder.AppendLine(error.Message);
                error = error.InnerException;
            }

            builder.AppendLine(error.Message);

            return builder.ToString();
        }

        private static string getFile()
        {
            try
            {
                var dirName = @"Logs";
                
                // The path is Logs\ddMMyyyy\H.txt, with the hour not zero-padded, for example
                // Logs\05032024\9.txt.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName, DateTime.Now.ToString("ddMMyyyy"), DateTime.Now.Hour.ToString() + ".txt"); // Адрес и имя файла. 
                FileInfo file = new FileInfo(path);
                if (file.Directory?.Exists == false)
                {
                    file.Directory?.Create(); // Если папка не существует - cоздаем ее
                }

                bool breakWrite = true;
                var count = 0;
                // A file that exists and is over 10 MB or locked moves the choice to the next
                // name, until one is missing or free.
                while (breakWrite)
                {
                    //размер 10 мб
                    file = new FileInfo(path);
                    if (file.Exists)
                    {
                        // When a file is over 10 MB (10485760 bytes) or locked, the next
                        // candidate is H_count.txt, starting at H_0.txt, in the same folder.
                        if (file.Length > 10 * 1024 * 1024 || IsFileLocked(file))
                        {
                            //создаем новый файл
                            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName, DateTime.Now.ToString("ddMMyyyy"), DateTime.Now.Hour.ToString() + "_" + count.ToString() + ".txt");
                        }
                        else
                        {
                            //файл не залокирован
                            if (!IsFileLocked(file))
                            {
                                breakWrite = false;
                            }
                        }
                    }
                    else
                    {
                        //файла нет
                        breakWrite = false;
                    }
                    count++;
                }
                return path;
            }
            catch(Exception ex)
            {
                // The failure goes to the console, as logging it would call getFile again. An
                // empty return makes AppendAllText throw, and the caller falls back to the console.
                Console.WriteLine(ex.Message);
                return "";
            }
        }

        // удаляем старые папки с логами 
        public static void DeleteOldFolder(){
            try
            {
                DateTime dateNow = DateTime.Today;
                var dirs = Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"));

                System.Collections.Generic.List<string> needsdirs = new System.Collections.Generic.List<string>();

                // The folders kept are today and the six days before it, seven in all.
                for (int i = 0; i < 7; i++)
                {
                    needsdirs.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", dateNow.AddDays(-i).ToString("ddMMyyyy")));
                }

                foreach (var dir in dirs)
                {
                    // The comparison is an exact string match on the "Logs\..." paths under the
                    // base directory.
                    // Directory.Delete fails if a folder still has subfolders.
                    if (!needsdirs.Contains(dir))
                    {
                        var files = Directory.GetFiles(dir);
                        foreach (var file in files)
                        {
                            System.IO.File.Delete(file);
                        }
                        Directory.Delete(dir);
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
                var filePath = Path.Combine("Logs", "temp.txt");
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
                System.IO.File.AppendAllText(filePath, data);
                return filePath;
            }
            catch(Exception ex)
            {
                Log(ex.Message,false);
            }
            return "";
        }

        private static bool IsFileLocked(FileInfo file)
        
        {
            try
            {
                // The file counts as locked when an exclusive read open throws an IOException.
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }
    }
}
