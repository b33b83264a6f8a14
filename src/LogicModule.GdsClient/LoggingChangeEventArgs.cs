namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// Provides the log level the gds server announced.
    /// </summary>
    public class LoggingChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The value is stored without a range check.
        /// </summary>
        public LoggingChangeEventArgs(int logLevel)
        {
            this.LogLevel = logLevel;
        }

        /// <summary>
        /// Gets the syslog severity (0 = emergency ... 7 = debug).
        /// </summary>
        public int LogLevel { get; private set; }
    }
}
