/*
 * Adapts the library's ILogWriter contract to an Enterprise Library LogWriter. Initialize resolves
 * a LogWriter from the Enterprise Library container and marks this instance Ready or
 * NotInitialized. Write turns each severity and message into a LogEntry in one fixed category. The
 * resolved writer is held in a static field, so all instances share it and the container is not
 * asked again once a resolution has succeeded.
 */
using System;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace LoggerLib.Writers
{
    public class EnterpriseLibraryLogWriter : ILogWriter
    {
        #region Construction
        static EnterpriseLibraryLogWriter()
        {
        }

        static Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Logging.LoggingExceptionHandler loggingExceptionHandler;

        static Microsoft.Practices.EnterpriseLibrary.Logging.Database.FormattedDatabaseTraceListener formattedDatabaseTraceListener;

        public EnterpriseLibraryLogWriter()
        {
            // The constructor initializes at once, so Logger.Initialize only calls Initialize
            // again on instances that are still not Ready.
            Initialize();
        }
        #endregion

        #region ILogWriter Members

        public WriterState State { get; set; }

        static Microsoft.Practices.EnterpriseLibrary.Logging.LogWriter _logWriter;

        public bool Initialize()
        {
            try
            {
                // A writer resolved by any earlier instance is reused, but this instance's own
                // State is still set below.
                if (_logWriter == null)
                {
                    _logWriter = Microsoft.Practices.EnterpriseLibrary.Common.Configuration.EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
                }
            }
            catch (Exception)
            {
                // Any exception from the container leaves this instance NotInitialized, which
                // makes Logger report PartialyInitialized.
                State = WriterState.NotInitialized;
                return false;
            }

            State = WriterState.Ready;
            return true;
        }

        /// <summary>
        /// Writes the specified log message.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="message">The message to log.</param>
        public void Write(Severity severity, string message)
        {
            // Entries are dropped silently until Initialize has succeeded.
            if (State != WriterState.Ready || _logWriter == null)
                return;

            var logEntry = new LogEntry
            {
                Categories = { "General Category" },
                Severity = GetTraceEventType(severity),
                Message = message
            };

            _logWriter.Write(logEntry);
        }

        #endregion

        #region GetTraceEventType
        /// <summary>
        /// Returns the TraceEventType based on the severity
        /// </summary>
        /// <param name="severity"></param>
        /// <returns></returns>
        private static System.Diagnostics.TraceEventType GetTraceEventType(Severity severity)
        {
            switch (severity)
            {
                case Severity.Critical: return System.Diagnostics.TraceEventType.Critical;
                case Severity.Error: return System.Diagnostics.TraceEventType.Error;
                case Severity.Warning: return System.Diagnostics.TraceEventType.Warning;
                case Severity.Information: return System.Diagnostics.TraceEventType.Information;
                case Severity.Verbose: return System.Diagnostics.TraceEventType.Verbose;
                // Values outside the declared Severity members, such as (Severity)7, are logged as
                // Information.
                default: return System.Diagnostics.TraceEventType.Information;
            }
        }
        #endregion
    }
}
