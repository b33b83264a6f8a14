namespace LogicModule.GdsClient
{
    /// <summary>
    /// The sign carries the meaning: positive works, negative failed, and zero is the default.
    /// </summary>
    public enum IpcStatus
    {
        /// <summary>:
        /// The logic module works as expected
        /// </summary>
        Ok = 1,

        /// <summary>:
        /// An unknown error occurred
        /// </summary>
        Unknown = 0,

        /// <summary>:
        /// An error occurred and the logic module is not functional
        /// </summary>
        Error = -1
    }
}
