using System;
using System.IO;
using Android.Runtime;

namespace syroNex.Classes.System
{
    /// <summary>
    /// Writes each unhandled exception, from the UI thread or any other, to crash.log in the folder
    /// given to InitAppCrashLogger.
    /// </summary>
    public static class clsAppCrashLogger
    {
        private static string _folder;

        /// <summary>
        /// The handlers are added on the first call only; a later call just moves the log.
        /// </summary>
        public static void InitAppCrashLogger(string folder)
        {
            if (_folder == null)
            {
                AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => writeLog(e.Exception);
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => writeLog(e.ExceptionObject as Exception);
            }
            _folder = folder;
        }

        private static void writeLog(Exception ex)
        {
            Directory.CreateDirectory(_folder);
            File.AppendAllText(Path.Combine(_folder, "crash.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + ex + Environment.NewLine);
        }
    }
}
