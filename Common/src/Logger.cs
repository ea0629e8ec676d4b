using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Common
{
    /// <summary>
    /// The programs' logs, one LoggerInstance for each key.
    /// </summary>
    public static class Logger
    {
        private static readonly object instancesLock = new object();
        private static Dictionary<string, LoggerInstance> instances = new Dictionary<string, LoggerInstance>();

        /// <summary>
        /// Opens "appName.log" in the user's temp folder under the given key.
        /// </summary>
        public static void CreateInstance(string appName, string key)
        {
            lock (instancesLock)
            {
                instances[key] = new LoggerInstance(Path.Combine(Path.GetTempPath(), appName + ".log"));
            }
        }

        /// <summary>
        /// The instance created under the key, or null.
        /// </summary>
        public static LoggerInstance GetInstance(string key)
        {
            lock (instancesLock)
            {
                LoggerInstance instance;
                instances.TryGetValue(key, out instance);
                return instance;
            }
        }
    }

    /// <summary>
    /// One log file. Each line carries the time and the method that wrote it.
    /// </summary>
    public class LoggerInstance
    {
        private readonly object fileLock = new object();
        private readonly string filePathName;

        public LoggerInstance(string filePathName)
        {
            this.filePathName = filePathName;
        }

        public string FilePathName
        {
            get { return filePathName; }
        }

        /// <summary>
        /// An empty text records that the calling method was entered.
        /// </summary>
        public void WriteLine(string text)
        {
            Write(new StackFrame(1).GetMethod(), text);
        }

        public void Log(TraceLevel level, string format, params object[] args)
        {
            string text = args.Length == 0 ? format : string.Format(format, args);
            Write(new StackFrame(1).GetMethod(), level + ": " + text);
        }

        private void Write(System.Reflection.MethodBase method, string text)
        {
            string caller = method == null ? string.Empty : (method.DeclaringType == null ? string.Empty : method.DeclaringType.Name + ".") + method.Name;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " + caller + ": " + text;
            lock (fileLock)
            {
                // Shared, so that another process of the program and a reader can keep the file
                // open meanwhile.
                using (StreamWriter writer = new StreamWriter(new FileStream(filePathName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
