/*
 * Extracts a zip archive into a folder, optionally replacing files already there. With overwrite
 * set, each entry's target path is resolved and checked to stay inside the destination, folder
 * entries only create folders, and any entry named appsettings.json is skipped so the copy on disk
 * stays as it is.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace QrPayLoader.Helper
{
    public static class ZipArchiveExtension
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            DirectoryInfo di = Directory.CreateDirectory(destinationDirectoryName);
            string destinationDirectoryFullPath = di.FullName;

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                string completeFileName = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, file.FullName));

                // Example: destination C:\App and entry ..\x.txt resolve to C:\x.txt, which fails
                // the prefix test and throws; entries extracted before it remain written.
                if (!completeFileName.StartsWith(destinationDirectoryFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Trying to extract file outside of destination directory. See this link for more info: https://snyk.io/research/zip-slip-vulnerability");
                }

                // Folder entries have an empty Name, as their full name ends with a slash.
                if (file.Name == "")
                {// Если файл пустой - то это папка, проверяем ее наличие и создаем:
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    continue;
                }
                if(file.Name == "appsettings.json")
                {
                    continue;
                }
                if (!Directory.Exists(Path.GetDirectoryName(completeFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                }
                file.ExtractToFile(completeFileName, true);

            }
        }
    }
}
