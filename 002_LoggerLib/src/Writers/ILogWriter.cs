namespace LoggerLib.Writers
{
    /// <summary>
    /// NotInitialized is zero, so a writer whose State was never assigned reads as not initialized.
    /// </summary>
    public enum WriterState
    {
        NotInitialized = 0,
        Ready
    }

    /// <summary>
    /// Logger calls Initialize only on writers whose State is not Ready.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// The state of the current writer
        /// </summary>
        WriterState State { get; set; }

        /// <summary>
        /// Initialize the log writer
        /// </summary>
        /// <returns></returns>
        bool Initialize();

        /// <summary>
        /// Write the log entry
        /// </summary>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        void Write(Severity severity, string message);
    }
}
