namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// This interface represents the connection layer to the GDS server
    /// </summary>
    public interface IGdsConnection : IDisposable
    {
        /// <summary>
        /// Is raised when the connection to the server is successful.
        /// </summary>
        event EventHandler<EventArgs> Connected;

        /// <summary>
        /// Is raised when the client disconnects from the server.
        /// </summary>
        event EventHandler<EventArgs> Disconnected;

        /// <summary>
        /// Is raised when there was an error.
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Is raised when a message is received from the server.
        /// </summary>
        event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Connects via ws (without encryption) to the gds server using host and port.
        /// </summary>
        void Connect(string host, int port);

        /// <summary>
        /// Connects via ws to the gds server using host and port.
        /// </summary>
        /// <param name="host">Host name or IP.</param>
        /// <param name="port">Port of the server.</param>
        /// <param name="secure">True if wss should be used for encryption, False if ws should be used (without encryption)</param>
        /// <param name="user">Basic auth user</param>
        /// <param name="password">Basic auth password</param>
        void Connect(string host, int port, bool secure, string user, string password);

        /// <summary>
        /// Connects via ws or wss to the gds server using uri. The best way to find the uri of the GDS server is to use MDNS cache.
        /// MDNSCache.GetHeartbeatServer(); or MdnsCache.GetClientServer()
        /// </summary>
        /// <param name="uri">The uri of the GDS server, can begin with 'ws://' or 'wss://'</param>
        void Connect(Uri uri);

        /// <summary>
        /// Connects via ws or wss to the gds server using uri. The best way to find the uri of the GDS server is to use MDNS cache.
        /// MDNSCache.GetHeartbeatServer(); or MdnsCache.GetClientServer()
        /// </summary>
        /// <param name="uri">The uri of the GDS server, can begin with 'ws://' or 'wss://'</param>
        /// <param name="basicAuthorization">Basic auth base64 encoded string</param>
        void Connect(Uri uri, string basicAuthorization);

        /// <summary>
        /// Shuts down the client.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends a message to the GDS server.
        /// </summary>
        /// <param name="message">The data to transmit.</param>
        void Send(string message);
    }
}
