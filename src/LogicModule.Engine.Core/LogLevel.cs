namespace LogicModule.Engine.Core
{
    /// <summary>
    /// The levels of the engine's log, from none to the most detailed.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Declared from least to most detailed. The underlying values run from 0 to 4 in this
        /// order.
        /// </summary>
        None,
        Error,
        Warning,
        Information,
        Debug
    }
}
