// Stands in for the logging of the BaseDotnetExtentions library (not served): `this.Log()` hands
// out a logger named after the caller's type; lines go to standard error.
using System;
using System.Collections.Generic;
using System.IO;

namespace Eidos.BaseDotnetExtentions
{
    public static class LogExtensions
    {
        public static Logger Log(this object owner)
        {
            return new Logger(owner == null ? "null" : owner.GetType().Name);
        }
    }

    public class Logger
    {
        private readonly string name;

        public Logger(string name)
        {
            this.name = name;
        }

        public void Debug(string format, params object[] args) { Write("DEBUG", null, format, args); }
        public void Debug(Exception ex, string format, params object[] args) { Write("DEBUG", ex, format, args); }
        public void Info(string format, params object[] args) { Write("INFO", null, format, args); }
        public void Info(Func<string> message) { Write("INFO", null, message(), null); }
        public void Warn(string format, params object[] args) { Write("WARN", null, format, args); }
        public void Error(Exception ex, string format, params object[] args) { Write("ERROR", ex, format, args); }
        public void Fatal(Exception ex, string format, params object[] args) { Write("FATAL", ex, format, args); }

        private void Write(string level, Exception ex, string format, object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}{4}", DateTime.Now, level, name, text,
                ex == null ? string.Empty : Environment.NewLine + ex);
            LogManager.Instance.Write(line);
        }
    }

    public class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private readonly object sync = new object();

        /// <summary>
        /// Whether the logging machinery reports its own troubles.
        /// </summary>
        public bool InternalLogsEnabled { get; set; }

        public void SetProperty(string name, string value)
        {
            properties[name] = value;
        }

        /// <summary>
        /// Stand-in: lines always go to standard error; the configuration file is only checked
        /// for presence.
        /// </summary>
        public static void ConfigureFromXMLFile(FileInfo file)
        {
            if (!file.Exists && Instance.InternalLogsEnabled)
            {
                Console.Error.WriteLine("Log configuration '{0}' not found", file.FullName);
            }
        }

        internal void Write(string line)
        {
            lock (sync)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}
