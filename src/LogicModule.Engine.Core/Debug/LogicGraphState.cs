namespace LogicModule.Engine.Core.Debug
{
    /// <summary>
    /// The state of a graph's event queue.
    /// </summary>
    public enum LogicGraphState
    {
        /// <summary>
        /// The runtime uses None only as a not-yet-decided marker and never reports it.
        /// </summary>
        None,
        EmptyQueue,
        FilledQueue,
        /// <summary>
        /// An executed node left a connected output undefined.
        /// </summary>
        Blocked,
        Disabled
    }
}
