/*
 * Tests the static Logger and its writers through a capturing writer, a console colour recorder
 * and temporary configuration files. ColourRecorder replaces Console.Out to see the colour of each
 * line, and WriteConfig rewrites an app config that maps the loggingConfiguration section to the
 * LoggingSettings handler. The last test points the AppDomain at such a file and rewrites it
 * between Logger.Initialize calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using LoggerLib;
using LoggerLib.Writers;
using Xunit;

namespace Tests
{
    // Logger is static, so its tests live in one class and never run in parallel with each other.
    public class LoggerTests
    {
        /// <summary>
        /// Initialize always succeeds and sets Ready; Initializations counts calls so a test can
        /// see whether Logger initialized an instance again.
        /// </summary>
        private class CaptureWriter : ILogWriter
        {
            public List<(Severity, string)> Entries = new List<(Severity, string)>();
            public int Initializations;

            public WriterState State { get; set; }

            public bool Initialize()
            {
                Initializations++;
                State = WriterState.Ready;
                return true;
            }

            public void Write(Severity severity, string message) => Entries.Add((severity, message));
        }

        private class ColourRecorder : StringWriter
        {
            public List<(ConsoleColor, string)> Lines = new List<(ConsoleColor, string)>();

            /// <summary>
            /// The colour is read as each line is written, so it reflects what the writer set
            /// before that line.
            /// </summary>
            public override void WriteLine(string value) => Lines.Add((Console.ForegroundColor, value));
        }

        private const string Section = "<configSections><section name='loggingConfiguration' type='Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings, Microsoft.Practices.EnterpriseLibrary.Logging' /></configSections>";

        private static void WriteConfig(string path, string loggingConfiguration) =>
            File.WriteAllText(path, $"<configuration>{Section}{loggingConfiguration}</configuration>");

        [Fact]
        public void InitializeRegistersOneInstanceOnceAndInitializesItUntilReady()
        {
            var writer = new CaptureWriter();

            // The same instance passed twice and then again is expected to be registered once and
            // initialized once, giving a single entry.
            Logger.Initialize(writer, writer);
            Logger.Initialize(writer);
            Logger.AddInformation("once");

            Assert.Equal(1, writer.Initializations);
            Assert.Equal(new[] { (Severity.Information, "once") }, writer.Entries);
        }

        [Fact]
        public void AddBuildsTheEntryFromMessageClassExceptionAndDetail()
        {
            var writer = new CaptureWriter();
            Logger.Initialize(writer);
            var ex = new InvalidOperationException("locked");
            var nl = Environment.NewLine;

            // Expected layout: message, tab, class in brackets, then Exception and Detail lines
            // when given; an empty class still prints [], and the bare Critical call leaves only
            // the message.
            Logger.AddError("Failed", "App.Device", ex, "retry later");
            // This overload takes the class and exception only, so the expected message part is
            // empty.
            Logger.AddWarning("App.Device", ex);
            Logger.AddVerbose("Empty class", "");
            Logger.Add(Severity.Critical, "Plain", null, null, "");

            Assert.Equal(new[]
            {
                (Severity.Error, $"Failed\t[App.Device]{nl}Exception: {ex}{nl}Detail: retry later"),
                (Severity.Warning, $"\t[App.Device]{nl}Exception: {ex}"),
                (Severity.Verbose, "Empty class\t[]"),
                (Severity.Critical, "Plain")
            }, writer.Entries);
        }

        [Fact]
        public void ConsoleLogWriterColoursEachLineBySeverityAndResetsTheColour()
        {
            var recorder = new ColourRecorder();
            var original = Console.Out;
            var colour = Console.ForegroundColor;
            Console.SetOut(recorder);
            try
            {
                var console = new ConsoleLogWriter();
                foreach (Severity severity in Enum.GetValues(typeof(Severity)))
                    console.Write(severity, severity.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Equal(new[]
            {
                (ConsoleColor.Red, "Critical"), (ConsoleColor.Red, "Error"), (ConsoleColor.Yellow, "Warning"),
                (ConsoleColor.White, "Information"), (ConsoleColor.Green, "Verbose")
            }, recorder.Lines);
            Assert.Equal(colour, Console.ForegroundColor);
        }

        [Fact]
        public void EnterpriseLibraryLogWriterWaitsForAValidConfigurationThenWritesEveryEntryToTheFile()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var config = Path.Combine(folder, "Tests.dll.config");
            var log = Path.Combine(folder, "general.log");
            const string route = "<categorySources><add name='General Category'><listeners><add name='File' /></listeners></add></categorySources>";
            WriteConfig(config, "");
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);
            var console = new StringWriter();
            var original = Console.Out;
            Console.SetOut(console);
            try
            {
                var enterprise = new EnterpriseLibraryLogWriter();
                Logger.Initialize(new ConsoleLogWriter(), enterprise);
                Logger.AddWarning("no section yet");
                // With no section the Enterprise Library writer cannot start but the console one
                // can, so Logger is only partly ready and the warning goes to the console.
                Assert.Equal(LoggerState.PartialyInitialized, Logger.State);

                WriteConfig(config, $"<loggingConfiguration><listeners />{route}</loggingConfiguration>");
                // Without the refresh, ConfigurationManager would keep answering from the section
                // it already read.
                ConfigurationManager.RefreshSection("loggingConfiguration");
                Logger.Initialize();
                // The route names a listener that is not defined, so reading the section fails,
                // the writer stays uninitialized and no file is created.
                Assert.Equal(WriterState.NotInitialized, enterprise.State);
                Assert.Contains("no section yet", console.ToString());
                Assert.False(File.Exists(log));

                WriteConfig(config, $"<loggingConfiguration><listeners><add name='File' fileName='{log}' /></listeners>{route}</loggingConfiguration>");
                ConfigurationManager.RefreshSection("loggingConfiguration");
                Logger.Initialize();
                Assert.Equal(LoggerState.Initialized, Logger.State);
                foreach (Severity severity in Enum.GetValues(typeof(Severity)))
                    Logger.Add(severity, "entry");
            }
            finally
            {
                Console.SetOut(original);
            }

            // Each line is severity, category and message separated by tabs, one per severity in
            // declaration order; the earlier warning is absent because it was logged before the
            // file writer was ready.
            Assert.Equal(new[]
            {
                "Critical\tGeneral Category\tentry", "Error\tGeneral Category\tentry", "Warning\tGeneral Category\tentry",
                "Information\tGeneral Category\tentry", "Verbose\tGeneral Category\tentry"
            }, File.ReadAllLines(log));
        }
    }
}
