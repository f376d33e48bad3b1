// Stand-in for the PQView4 SDK's logger (PQView.Core.Logger): the stand-in logs its own connects
// and queries to every added callback when the level allows.

using System;
using System.Collections.Generic;

namespace PQView.Core.Logger
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }

    public static class Log
    {
        #region [ Members ]

        private static readonly List<Action<LogLevel, DateTime, TimeSpan, string, string>> s_loggers = new List<Action<LogLevel, DateTime, TimeSpan, string, string>>();

        #endregion

        #region [ Properties ]

        public static LogLevel Level { get; set; } = LogLevel.Info;

        #endregion

        #region [ Methods ]

        public static void AddLogger(Action<LogLevel, DateTime, TimeSpan, string, string> logger)
        {
            lock (s_loggers)
                s_loggers.Add(logger);
        }

        internal static void Write(LogLevel level, TimeSpan timeSpan, string context, string message)
        {
            Action<LogLevel, DateTime, TimeSpan, string, string>[] loggers;

            if (level < Level)
                return;

            lock (s_loggers)
                loggers = s_loggers.ToArray();

            foreach (Action<LogLevel, DateTime, TimeSpan, string, string> logger in loggers)
                logger(level, DateTime.Now, timeSpan, context, message);
        }

        #endregion
    }
}
