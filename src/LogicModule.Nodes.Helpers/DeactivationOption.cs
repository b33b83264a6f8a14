namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// This class understands the different deactivation options
    /// </summary>
    public static class DeactivateOption
    {
        /// <summary>
        /// The Finish option for the deactivation action
        /// </summary>
        public const string Finish = "Finish";

        /// <summary>
        /// The Abort option for the deactivation action
        /// </summary>
        public const string Abort = "Abort";

        /// <summary>
        /// The AbortAndSend option for the deactivation action
        /// </summary>
        public const string AbortAndSend = "AbortAndSend";

        /// <summary>
        /// The Pause option for the deactivation action
        /// </summary>
        public const string Pause = "Pause";

        /// <summary>
        /// The PauseAndSend option for the deactivation action
        /// </summary>
        public const string PauseAndSend = "PauseAndSend";

        /// <summary>
        /// Allowed deactivation actions when the pausable option is not allowed
        /// </summary>
        public static readonly string[] AllowedDeactivationActionOptions = { AbortAndSend, Abort, Finish };

        /// <summary>
        /// Allowed deactivation actions when the pausable option is allowed
        /// </summary>
        public static readonly string[] PausableAllowedDeactivationActionOptions = { AbortAndSend, Abort, Finish, Pause, PauseAndSend };
    }
}
