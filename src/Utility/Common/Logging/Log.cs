using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Static facade over log4net: one logger per category name, and a default logger
    /// ("TrackIt") for the overloads without a category.
    /// </summary>
    public static class Log
    {
        private const string DefaultLoggerName = "TrackIt";

        /// <summary>
        /// Info shown as "INFO" but ranked above every level but OFF, so that InfoForce passes
        /// any level setting short of switching logging off.
        /// </summary>
        private static readonly Level _forcedInfo = new Level(Level.Off.Value - 1, Level.Info.Name, Level.Info.DisplayName);

        private static readonly ConcurrentDictionary<string, ILog> _loggers = new ConcurrentDictionary<string, ILog>();

        private static readonly ILog _default = GetLogger(DefaultLoggerName);

        /// <summary>True when the default logger logs debug messages.</summary>
        public static bool IsDebugLoggingEnabled
        {
            get { return _default.IsDebugEnabled; }
        }

        /// <summary>True when the default logger logs info messages.</summary>
        public static bool IsInfoLoggingEnabled
        {
            get { return _default.IsInfoEnabled; }
        }

        public static void Debug(string format, params object[] args)
        {
            if (_default.IsDebugEnabled)
            {
                _default.Debug(Format(format, args));
            }
        }

        public static void Debug(LoggingCategory category, string message)
        {
            GetLogger(category).Debug(message);
        }

        public static void Info(string message)
        {
            _default.Info(message);
        }

        public static void Info(LoggingCategory category, string format, params object[] args)
        {
            ILog logger = GetLogger(category);
            if (logger.IsInfoEnabled)
            {
                logger.Info(Format(format, args));
            }
        }

        /// <summary>Logs an info message whatever level the category's logger is set to (unless OFF).</summary>
        public static void InfoForce(LoggingCategory category, string message)
        {
            GetLogger(category).Logger.Log(typeof(Log), _forcedInfo, message, null);
        }

        public static void Warn(LoggingCategory category, string message)
        {
            GetLogger(category).Warn(message);
        }

        /// <summary>Logs an error; <paramref name="format"/> is taken as is when no arguments are given.</summary>
        public static void Error(string format, params object[] args)
        {
            if (_default.IsErrorEnabled)
            {
                _default.Error(Format(format, args));
            }
        }

        /// <summary>Logs the exception's message with the exception.</summary>
        public static void Error(Exception e)
        {
            _default.Error(e.Message, e);
        }

        public static void Fatal(string message)
        {
            _default.Fatal(message);
        }

        /// <summary>Starts timing a block; see <see cref="TraceOut(Stopwatch)"/>.</summary>
        public static Stopwatch TraceIn()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>Logs <paramref name="label"/> at debug level and starts timing.</summary>
        public static Stopwatch TraceIn(string label)
        {
            if (_default.IsDebugEnabled)
            {
                _default.Debug(label);
            }
            return Stopwatch.StartNew();
        }

        /// <summary>Logs entry to the calling member under the category at debug level and starts timing.</summary>
        public static Stopwatch TraceIn(LoggingCategory category, [CallerMemberName] string caller = "")
        {
            ILog logger = GetLogger(category);
            if (logger.IsDebugEnabled)
            {
                logger.Debug("-> " + caller);
            }
            return Stopwatch.StartNew();
        }

        /// <summary>Logs the elapsed time at debug level.</summary>
        public static void TraceOut(Stopwatch stopwatch)
        {
            if (_default.IsDebugEnabled)
            {
                _default.Debug("Elapsed: " + Elapsed(stopwatch));
            }
        }

        /// <summary>Logs <paramref name="label"/> and the elapsed time at debug level.</summary>
        public static void TraceOut(Stopwatch stopwatch, string label)
        {
            if (_default.IsDebugEnabled)
            {
                _default.Debug(label + " (" + Elapsed(stopwatch) + ")");
            }
        }

        /// <summary>Logs the exit of the calling member and the elapsed time under the category at debug level.</summary>
        public static void TraceOut(LoggingCategory category, Stopwatch stopwatch, [CallerMemberName] string caller = "")
        {
            ILog logger = GetLogger(category);
            if (logger.IsDebugEnabled)
            {
                logger.Debug("<- " + caller + " (" + Elapsed(stopwatch) + ")");
            }
        }

        private static ILog GetLogger(LoggingCategory category)
        {
            return GetLogger(category.Name);
        }

        private static ILog GetLogger(string name)
        {
            return _loggers.GetOrAdd(name, n => LogManager.GetLogger(typeof(Log).Assembly, n));
        }

        private static string Elapsed(Stopwatch stopwatch)
        {
            return stopwatch.Elapsed.TotalMilliseconds.ToString("0.###", CultureInfo.InvariantCulture) + " ms";
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            return string.Format(format, args);
        }
    }
}
