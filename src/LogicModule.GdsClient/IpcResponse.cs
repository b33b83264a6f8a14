namespace LogicModule.GdsClient
{
    public enum IpcResponse
    {
        /// <summary>
        /// Zero, the default of an unset value, which states no outcome.
        /// </summary>
        None,

        /// <summary>
        /// Message was processed
        /// </summary>
        Ok,

        /// <summary>
        /// Message couln't be processed
        /// </summary>
        Error,

        /// <summary>
        /// Message didn't match anything
        /// </summary>
        Unhandled
    }
}
