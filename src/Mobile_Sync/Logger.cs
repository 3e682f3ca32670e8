/*
 * Appends each message, prefixed with a 12-hour local timestamp, to log.txt in the settings
 * folder; a failed write goes to debug output.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Mobile_Sync
{
    static class Logger
    {
        private static readonly string file = Path.Combine(clsSetting.folder, "log.txt");

        public static void LogMessage(string message)
        {
            try
            {
                // The shared path string is the lock, so writers in this process never interleave
                // lines.
                lock (file)
                {
                    File.AppendAllText(file, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
