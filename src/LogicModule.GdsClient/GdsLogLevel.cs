namespace LogicModule.GdsClient
{
    /// <summary>
    /// The level of a log message.
    /// </summary>
    public enum GdsLogLevel
    {
        /// <summary>
        /// Zero is the default of an unset field, so Undefined stays outside the real levels. A
        /// smaller number means a more severe level, from Crash at 1 to Verbose at 7.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The 'Verbose' log level: described as debug logs with a high verbosity.
        /// </summary>
        Verbose = 7,

        /// <summary>
        /// The 'Info' log level: should be used for general information.
        /// </summary>
        Info = 6,

        /// <summary>
        /// The 'Warning' log level: should be used to log warnings (logging something about a user error).
        /// </summary>
        Warn = 4,

        /// <summary>
        /// The 'Error' log level: should be used for errors (logging something about a fatal issue).
        /// </summary>
        Error = 3,

        /// <summary>
        /// The 'Crash' log level: is the highest priority log and should be used to log application crashes of level kernel panic
        /// </summary>
        Crash = 1,
    }
}
