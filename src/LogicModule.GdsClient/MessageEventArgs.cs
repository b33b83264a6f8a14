namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// Simple class, which encapsulates a received message
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// The private setter means only the constructor sets the message.
        /// </summary>
        public string Message { get; private set; }
    }
}
