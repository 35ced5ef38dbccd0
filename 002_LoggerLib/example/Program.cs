/*
 * Starts the static Logger with a console writer and an Enterprise Library writer and prints its
 * state. It then logs one entry at each severity through the Add helpers, with and without a class
 * name, exception and detail.
 */
using System;
using System.IO;
using LoggerLib;
using LoggerLib.Writers;

// App.config routes "General Category" to example.log through the Enterprise Library stand-in in stubs/.
Logger.Initialize(new ConsoleLogWriter(), new EnterpriseLibraryLogWriter());
Console.WriteLine($"Logger.State: {Logger.State}");

Logger.AddInformation("Example started", "LoggerLib.Example");
Logger.AddWarning("Disk space is low");
Logger.AddVerbose("Reading settings", "LoggerLib.Example");
Logger.AddError("Could not save", "LoggerLib.Example", new InvalidOperationException("The file is locked"), "Retrying in 5 seconds");
Logger.Add(Severity.Critical, "Shutting down");

Console.WriteLine($"The Enterprise Library entries are in {Path.GetFullPath("example.log")}");
