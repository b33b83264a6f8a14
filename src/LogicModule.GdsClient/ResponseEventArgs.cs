namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// Provides the response of the watchdog to a message.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Holds Ok, Error or Unhandled as parsed by IpcClient.
        /// </summary>
        public ResponseEventArgs(IpcResponse response)
        {
            this.Response = response;
        }

        public IpcResponse Response { get; private set; }
    }
}
