/*
 * Holds static I/O helpers for the rest of the layer: reading non-empty lines from signal files,
 * validating and creating directories, deriving a strategy name from a file name, and opening
 * isolated storage.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.RegularExpressions;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    public static class FileHelper
    {
        // ReadLines 以 code page 950 讀取訊號檔
        static FileHelper()
        {
            // Code page 950 is only available on .NET Core after this provider is registered. The
            // static constructor runs before the first member is used.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static List<string> ReadLines(string path)
        {
            var lines = new List<string>();
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var textReader = new StreamReader(fileStream, Encoding.GetEncoding(950)))
            {
                while (!textReader.EndOfStream)
                {
                    var line = textReader.ReadLine();
                    // Empty lines are dropped, so the returned list holds only non-empty lines.
                    if (!string.IsNullOrEmpty(line))
                        lines.Add(line);
                }
                return lines;
            }
        }

        public static bool IsValidPathFormat(string path)
        {
            // Requires a drive letter, a colon and a backslash, then any characters except / : * ?
            // " < > |. For example, C:\Signals\Out passes, while C:/Signals, a bare C: and
            // \\server\share fail.
            return Regex.IsMatch(path, @"^[a-zA-Z]:\\[^\/:*?""<>|]*$");
        }

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (Directory.Exists(path))
                return;
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// For example, D:\sig\Breakout.txt yields Breakout.
        /// </summary>
        public static string GetStrategyNameByFile(string path) => Path.GetFileNameWithoutExtension(path);

        public static IsolatedStorageFile GetIsolatedStorageFile()
        {
            try
            {
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch
            {
                // This is the fallback for any failure from the application-scoped store, such as
                // when no application identity is available.
                return IsolatedStorageFile.GetUserStoreForAssembly();
            }
        }
    }

}
