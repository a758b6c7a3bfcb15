/*
 * Appends timestamped event lines to one log file through a lazily created singleton; a lock keeps
 * lines from concurrent callers whole.
 */
using System;
using System.IO;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.Log
{
    /// <summary>
    /// Appends the plug-in's events to PhomePlugin.log in the log folder
    /// </summary>
    public class Logger
    {
        private const string LOG_FILE = "PhomePlugin.log";
        private static Logger ourInstance;
        private static object ourInstanceLock = new object();
        private object myWriteLock = new object();

        private Logger()
        {
        }

        public static Logger GetInstance()
        {
            if (ourInstance == null)
            {
                lock (ourInstanceLock)
                {
                    // Checked again inside the lock, so two first callers still create only one
                    // instance.
                    if (ourInstance == null)
                    {
                        ourInstance = new Logger();
                    }
                }
            }
            return ourInstance;
        }

        public void LogEvent(string source, LogLevel level, string message)
        {
            // Each line holds local time to the millisecond, the level name, the source and the
            // message. The folder is read from Settings on every call, and a failing write throws
            // to the caller.
            lock (myWriteLock)
            {
                File.AppendAllText(Path.Combine(Settings.GetInstance().LogDir, LOG_FILE), string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now, level, source, message, Environment.NewLine));
            }
        }
    }
}
