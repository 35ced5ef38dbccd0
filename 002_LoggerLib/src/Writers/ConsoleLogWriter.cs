using System;

namespace LoggerLib.Writers
{
    public class ConsoleLogWriter : ILogWriter
    {
        public ConsoleLogWriter()
        {
            // Initialization cannot fail here, so a new console writer is always Ready.
            Initialize();
        }

        public WriterState State { get; set; }

        #region ILogWriter Members

        /// <summary>
        /// Initialize the ConsoleLog writer
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            State = WriterState.Ready;
            return true;
        }

        /// <summary>
        /// Write the log entry to the console
        /// </summary>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        public void Write(Severity severity, string message)
        {
            //there is a very small chance that multiple threads are trying to write logs
            lock (Console.Out)
            {
                // Any severity outside these cases keeps whatever colour the console already has.
                switch (severity)
                {
                    case Severity.Critical:
                    case Severity.Error:
                        Console.ForegroundColor = ConsoleColor.Red;
                        break;
                    case Severity.Warning:
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        break;
                    case Severity.Verbose:
                        Console.ForegroundColor = ConsoleColor.Green;
                        break;
                    case Severity.Information:
                        Console.ForegroundColor = ConsoleColor.White;
                        break;
                }
                // The colour is set, the line written and the colour reset inside one lock, so
                // another thread cannot change the colour mid-line.
                Console.WriteLine(message);
                // Resetting after every line keeps the colour from carrying over into output
                // written without this writer.
                Console.ResetColor();
            }
        }

        #endregion
    }
}
