// Stand-in for the maker's EasySoft.Services logger, which can't be had: only the member LibRro calls.
using System;
using System.IO;

namespace EasySoft.Services.Loggers
{
    public static class Logger
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Appends 'HH:mm:ss.fff : message' to the day's yyyy-MM-dd.log beside the library's
        /// WinTerminal logs. Never throws.
        /// </summary>
        public static void FileWrite(string message)
        {
            lock (locker)
            {
                try
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\WinTerminal\\Logs\\";
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(folder + DateTime.Now.ToString("yyyy-MM-dd") + ".log",
                        DateTime.Now.ToString("HH:mm:ss.fff") + " : " + message + Environment.NewLine);
                }
                catch { }
            }
        }
    }
}
