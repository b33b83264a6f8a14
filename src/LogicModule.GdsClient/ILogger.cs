namespace LogicModule.GdsClient
{
    /// <summary>
    /// Logging sink for the client, with one pair of methods per level. In each pair, the overload
    /// without 'local' leaves local output to the implementation, and passing true also logs
    /// locally. LogLevel uses GdsLogLevel, where a smaller number means a more severe level, from
    /// Crash at 1 to Verbose at 7. How LogLevel filters the messages is left to the implementation,
    /// so callers cannot assume a message below the level is dropped.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Returns or sets the current log level
        /// </summary>
        GdsLogLevel LogLevel { get; set; }

        /// <summary>
        /// Prints a log with level 'Information'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogInfo(string message);

        /// <summary>
        /// Prints a log with level 'Information'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogInfo(string message, bool local);

        /// <summary>
        /// Prints a log with level 'Error'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogError(string message);

        /// <summary>
        /// Prints a log with level 'Error'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogError(string message, bool local);

        /// <summary>
        /// Prints a log with level 'Debug'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogDebug(string message);

        /// <summary>
        /// Prints a log with level 'Debug'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogDebug(string message, bool local);

        /// <summary>
        /// Prints a log with level 'Warning'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogWarning(string message);

        /// <summary>
        /// Prints a log with level 'Warning'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogWarning(string message, bool local);

        /// <summary>
        /// Prints a log with level 'Crash'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogCrash(string message);

        /// <summary>
        /// Prints a log with level 'Crash'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogCrash(string message, bool local);

        /// <summary>
        /// Prints a log with level 'Verbose'.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogVerbose(string message);

        /// <summary>
        /// Prints a log with level 'Verbose'.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="local">True if also log locally.</param>
        void LogVerbose(string message, bool local);
    }
}
