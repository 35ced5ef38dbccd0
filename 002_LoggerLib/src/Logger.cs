using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LoggerLib.Writers;

namespace LoggerLib
{
    public enum LoggerState
    {
        NotInitialized = 0,
        PartialyInitialized,
        Initialized
    }

    public enum Severity
    {
        Critical = 0,
        Error,
        Warning,
        Information,
        Verbose
    }

    public static class Logger
    {
        /// <summary>
        /// Writers are kept for the life of the process; nothing removes them, and the list has no
        /// locking of its own.
        /// </summary>
        static List<ILogWriter> _logWriters = new List<ILogWriter>();

        public static LoggerState State { get; private set; }

        /// <summary>
        /// Call this in the composition root of the application
        /// This function can be call multiple times. Each time will be added to the 
        /// collection of sinks
        /// </summary>
        /// <param name="logWritersParams"></param>
        public static void Initialize(params ILogWriter[] logWritersParams)
        {
            //we are going to append all the new writers to the current list
            foreach (ILogWriter logWriter in logWritersParams)
            {
                // Contains compares references unless a writer overrides Equals, so passing the
                // same instance twice registers it once, while two separate instances are both
                // kept.
                if (!_logWriters.Contains(logWriter))
                    _logWriters.Add(logWriter);
            }

            // Every registered writer not yet Ready is retried here, including ones added by
            // earlier calls.
            foreach (ILogWriter logWriter in _logWriters)
            {
                if(logWriter.State != WriterState.Ready)
                    logWriter.Initialize();
            }

            // With one console writer and one enterprise writer whose configuration failed, State
            // becomes PartialyInitialized; logging still reaches the console.
            if (_logWriters.Any(logWriter => logWriter.State == WriterState.NotInitialized))
                State = LoggerState.PartialyInitialized;
            else
                State = LoggerState.Initialized;
        }

        /// <summary>
        /// Adds an error level event to the log
        /// </summary>
        /// <param name="message">The info to be logged</param>
        public static void AddError(string message)
        {
            LoggerLib.Logger.Add(Severity.Error, message);
        }

        /// <summary>
        /// Adds an warning level event to the log
        /// </summary>
        /// <param name="message">The info to be logged</param>
        public static void AddWarning(string message)
        {
            LoggerLib.Logger.Add(Severity.Warning, message);
        }

        /// <summary>
        /// Adds an information level event to the log
        /// </summary>
        /// <param name="message">The info to be logged</param>
        public static void AddInformation(string message)
        {
            LoggerLib.Logger.Add(Severity.Information, message);
        }

        /// <summary>
        /// Add a new log
        /// </summary>
        /// <param name="severity">Type of log</param>
        /// <param name="message">Info to log</param>
        public static void Add(Severity severity, string message)
        {
            // The shorter overloads all funnel into the five-argument Add, so formatting and
            // filtering live in one place.
            LoggerLib.Logger.Add(severity, message, null, null, null);
        }

        /// <summary>
        /// Adds an error level event to the log
        /// </summary>
        /// <param name="classFullName"></param>
        /// <param name="ex"></param>
        public static void AddError(string classFullName, Exception ex)
        {
            // Exception-only overloads pass an empty message, so the line starts with the tab and
            // the class name.
            LoggerLib.Logger.Add(Severity.Error, string.Empty, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an warning level event to the log
        /// </summary>
        /// <param name="classFullName"></param>
        /// <param name="ex"></param>
        public static void AddWarning(string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(Severity.Warning, string.Empty, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an information level event to the log
        /// </summary>
        /// <param name="classFullName"></param>
        /// <param name="ex"></param>
        public static void AddInformation(string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(Severity.Information, string.Empty, classFullName, ex, null);
        }

        /// <summary>
        /// Add a new log
        /// </summary>
        /// <param name="severity">Type of log</param>
        /// <param name="classFullName"></param>
        /// <param name="ex"></param>
        public static void Add(Severity severity, string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(severity, string.Empty, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an error level event to the log
        /// </summary>
        public static void AddError(string message, string classFullName)
        {
            LoggerLib.Logger.Add(Severity.Error, message, classFullName, null, null);
        }

        /// <summary>
        /// Adds an warning level event to the log
        /// </summary>
        public static void AddWarning(string message, string classFullName)
        {
            LoggerLib.Logger.Add(Severity.Warning, message, classFullName, null, null);
        }

        /// <summary>
        /// Adds an information level event to the log
        /// </summary>
        public static void AddInformation(string message, string classFullName)
        {
            LoggerLib.Logger.Add(Severity.Information, message, classFullName, null, null);
        }

        /// <summary>
        /// Adds an verbose level event to the log
        /// </summary>
        public static void AddVerbose(string message, string classFullName)
        {
            LoggerLib.Logger.Add(Severity.Verbose, message, classFullName, null, null);
        }

        /// <summary>
        /// Add a new log
        /// </summary>
        public static void Add(Severity severity, string message, string classFullName)
        {
            LoggerLib.Logger.Add(severity, message, classFullName, null, null);
        }

        /// <summary>
        /// Adds an error level event to the log
        /// </summary>
        public static void AddError(string message, string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(Severity.Error, message, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an warning level event to the log
        /// </summary>
        public static void AddWarning(string message, string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(Severity.Warning, message, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an information level event to the log
        /// </summary>
        public static void AddInformation(string message, string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(Severity.Information, message, classFullName, ex, null);
        }

        public static void Add(Severity severity, string message, string classFullName, Exception ex)
        {
            LoggerLib.Logger.Add(severity, message, classFullName, ex, null);
        }

        /// <summary>
        /// Adds an error level event to the log
        /// </summary>
        public static void AddError(string message, string classFullName, Exception ex, string detail)
        {
            LoggerLib.Logger.Add(Severity.Error, message, classFullName, ex, detail);
        }

        /// <summary>
        /// Add a new log
        /// </summary>
        public static void Add(Severity severity, string message, string classFullName, Exception ex, string detail)
        {
            // Before the first Initialize call all messages are dropped; once any call has run,
            // even with no writers, State is no longer NotInitialized.
            if (State == LoggerState.NotInitialized)
                return;

            // A null message gives an empty builder instead of throwing.
            StringBuilder errorMessage = new StringBuilder(message);
            // An empty class name still adds the tab and empty brackets; only null leaves them
            // out.
            if (classFullName != null)
                errorMessage.AppendFormat("\t[{0}]", classFullName);
            if (ex != null)
            {
                // Each extra part goes on its own line, for example "Failed\t[App.Device]", then
                // "Exception: ...", then "Detail: ...".
                errorMessage.AppendLine();
                errorMessage.AppendFormat("Exception: {0}", ex.ToString());
            }
            // Unlike the class name, an empty detail string is left out entirely.
            if (!string.IsNullOrEmpty(detail))
            {
                errorMessage.AppendLine();
                errorMessage.AppendFormat("Detail: {0}", detail);
            }

            // One writer that throws stops the writers after it from receiving the entry.
            foreach (ILogWriter writer in _logWriters)
                writer.Write(severity, errorMessage.ToString());
        }
    }
}
