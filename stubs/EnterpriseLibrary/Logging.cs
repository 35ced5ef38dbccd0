// Stand-in for Enterprise Library 5 logging: entries routed by category to flat file listeners.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public ICollection<string> Categories { get; set; } = new List<string>();

        public TraceEventType Severity { get; set; }

        public string Message { get; set; }
    }

    public class LogWriter
    {
        private readonly Dictionary<string, List<FlatFileTraceListener>> _categorySources;

        internal LogWriter(Dictionary<string, List<FlatFileTraceListener>> categorySources)
        {
            _categorySources = categorySources;
        }

        /// <summary>
        /// Hands the entry to every listener of each of its categories; a category with no route is dropped.
        /// </summary>
        public void Write(LogEntry logEntry)
        {
            lock (_categorySources)
            {
                foreach (var category in logEntry.Categories)
                {
                    // Enterprise Library also applies its configured filters and can pass entries
                    // for unknown categories to a special source; this writer does neither.
                    if (_categorySources.TryGetValue(category, out var listeners))
                        listeners.ForEach(listener => listener.Write(logEntry));
                }
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public class TextFormatter
    {
        public string Format(LogEntry logEntry)
        {
            // Fixed layout of severity, categories and message on one line; Enterprise Library's
            // TextFormatter fills a configurable template instead.
            return $"{logEntry.Severity}\t{string.Join(", ", logEntry.Categories)}\t{logEntry.Message}";
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public class FlatFileTraceListener
    {
        private readonly Formatters.TextFormatter _formatter = new Formatters.TextFormatter();

        public FlatFileTraceListener(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public void Write(LogEntry logEntry)
        {
            System.IO.File.AppendAllText(FileName, _formatter.Format(logEntry) + System.Environment.NewLine);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Reads the loggingConfiguration section: listeners with a name and a fileName, and category
    /// sources that name their listeners. The section reads as the log writer it configures.
    /// </summary>
    public class LoggingSettings : System.Configuration.IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            var listeners = new Dictionary<string, FlatFileTraceListener>();
            foreach (System.Xml.XmlElement listener in section.SelectNodes("listeners/add"))
                listeners[listener.GetAttribute("name")] = new FlatFileTraceListener(listener.GetAttribute("fileName"));

            var categorySources = new Dictionary<string, List<FlatFileTraceListener>>();
            foreach (System.Xml.XmlElement category in section.SelectNodes("categorySources/add"))
            {
                var routes = categorySources[category.GetAttribute("name")] = new List<FlatFileTraceListener>();
                foreach (System.Xml.XmlElement reference in category.SelectNodes("listeners/add"))
                {
                    var name = reference.GetAttribute("name");
                    routes.Add(listeners.TryGetValue(name, out var listener)
                        ? listener
                        : throw new System.Configuration.ConfigurationErrorsException($"Category '{category.GetAttribute("name")}' names the undefined listener '{name}'.", reference));
                }
            }
            // The section object is the LogWriter itself; in Enterprise Library, LoggingSettings
            // is a configuration section whose data builds the writer.
            return new LogWriter(categorySources);
        }
    }
}
