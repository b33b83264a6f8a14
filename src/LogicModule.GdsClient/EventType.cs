namespace LogicModule.GdsClient
{
    /// <summary>
    /// The type of notification. (DataPoints are also channels as well.)
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// No notifications. Use this type with SetItems to set custom notifications.
        /// </summary>
        None,

        /// <summary>
        /// Device notification, this does not register for the channels or datapoints
        /// </summary>
        Devices,

        /// <summary>
        /// Channel notification, this does not register for the datapoints
        /// </summary>
        Channels,

        /// <summary>
        /// Datapoint notification
        /// </summary>
        DataPoints,

        /// <summary>
        /// All notifications
        /// </summary>
        All,

        /// <summary>
        /// Notifications for the items this client has asked for
        /// </summary>
        RequestResponse
    }
}
