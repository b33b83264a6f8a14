namespace LogicModule.GdsClient
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A request to the gds server failed.
    /// </summary>
    [Serializable]
    public class GdsServerException : Exception
    {
        /// <summary>
        /// Carries the message text of a failed request to the gds server.
        /// </summary>
        public GdsServerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Serializable exceptions need this constructor to be deserialized.
        /// </summary>
        protected GdsServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
