/*
 * Connects a ClientWebSocket synchronously, then reads it on a background thread that joins UTF-8
 * text messages from their chunks and raises MessageReceived for each whole message. Connected is
 * raised after that thread starts. Disconnected is raised when the loop ends, or at once when
 * connecting fails. sendLock lets only one Send or close frame at a time reach the socket. The
 * socket field holds the latest connected socket, and the receive loop compares against it to stay
 * quiet about the errors of a replaced one.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The WebSocket connection (ws or wss) to the GDS server.
    /// </summary>
    public class GdsConnection : IGdsConnection
    {
        /// <summary>
        /// Receive chunk size; longer messages arrive in several chunks that the loop joins.
        /// </summary>
        private const int ReceiveBufferSize = 8192;
        private const string ThreadName = "GDS Receive Thread";

        private readonly ILogger logger;
        private readonly object sendLock = new object();
        /// <summary>
        /// Replaced by each successful Connect; read without a lock by Send and Disconnect.
        /// </summary>
        private ClientWebSocket socket;

        public GdsConnection(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this.logger = logger;
        }

        public event EventHandler<EventArgs> Connected;

        public event EventHandler<EventArgs> Disconnected;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public void Connect(string host, int port)
        {
            this.Connect(host, port, false, null, null);
        }

        public void Connect(string host, int port, bool secure, string user, string password)
        {
            var uri = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/", secure ? "wss" : "ws", host, port));
            string basicAuthorization = null;
            if (!string.IsNullOrEmpty(user))
            {
                // A null password counts as empty in the concatenation. E.g. user "u", password
                // "p" give "u:p", which encodes to "dTpw".
                basicAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }

            this.Connect(uri, basicAuthorization);
        }

        public void Connect(Uri uri)
        {
            this.Connect(uri, null);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "A failed connect is reported by the events.")]
        public void Connect(Uri uri, string basicAuthorization)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // A new ClientWebSocket is made on every call because one that has connected cannot
            // connect again.
            var webSocket = new ClientWebSocket();
            if (!string.IsNullOrEmpty(basicAuthorization))
            {
                webSocket.Options.SetRequestHeader("Authorization", "Basic " + basicAuthorization);
            }

            try
            {
                // Blocks the caller until the handshake succeeds or fails.
                webSocket.ConnectAsync(uri, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // On failure the field keeps its old value, no thread starts, and listeners see
                // ErrorOccurred followed by Disconnected.
                webSocket.Dispose();
                this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(ex));
                this.OnEvent(this.Disconnected, EventArgs.Empty);
                return;
            }

            // Set before the thread starts and before Connected, so a Connected handler can
            // already Send, e.g. the register request.
            this.socket = webSocket;
            this.logger.LogDebug(Resources.ClientConnected);
            new Thread(() => this.ReceiveLoop(webSocket)) { IsBackground = true, Name = ThreadName }.Start();
            this.OnEvent(this.Connected, EventArgs.Empty);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The connection may already be gone.")]
        public void Disconnect()
        {
            var webSocket = this.socket;
            if (webSocket == null || webSocket.State != WebSocketState.Open)
            {
                return;
            }

            try
            {
                lock (this.sendLock)
                {
                    // The lock keeps the close frame from overlapping a Send. The wait stops after
                    // one second; the close may still be unfinished then.
                    webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(TimeSpan.FromSeconds(1));
                }

                // Mono may leave the pending receive waiting after the close handshake: abort ends it.
                webSocket.Abort();
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex.Message);
            }
        }

        /// <summary>
        /// Blocks until the message is sent; if no connection has ever been set up, it throws
        /// InvalidOperationException.
        /// </summary>
        public void Send(string message)
        {
            var webSocket = this.socket;
            if (webSocket == null)
            {
                throw new InvalidOperationException(Resources.ClientDisconnected);
            }

            var data = Encoding.UTF8.GetBytes(message);
            // ClientWebSocket allows only one send at a time, so callers on different threads are
            // queued here.
            lock (this.sendLock)
            {
                webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing the field after disposal makes later Sends throw, and the receive loop then
        /// treats its own end as expected and raises no error.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.socket != null)
            {
                this.Disconnect();
                this.socket.Dispose();
                this.socket = null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "not catching would stop receiving thread")]
        private void ReceiveLoop(ClientWebSocket webSocket)
        {
            var buffer = new byte[ReceiveBufferSize];
            var message = new StringBuilder();
            var decoder = Encoding.UTF8.GetDecoder();
            // The decoder keeps a multi-byte character that is split across two chunks and
            // finishes it with the next one. It flushes when the message ends.
            var chars = new char[Encoding.UTF8.GetMaxCharCount(ReceiveBufferSize)];
            try
            {
                // CloseSent is included so the loop still reads the server's close reply after
                // Disconnect sends its own close frame.
                while (webSocket.State == WebSocketState.Open || webSocket.State == WebSocketState.CloseSent)
                {
                    var result = webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    var count = decoder.GetChars(buffer, 0, result.Count, chars, 0, result.EndOfMessage);
                    message.Append(chars, 0, count);
                    if (result.EndOfMessage)
                    {
                        var text = message.ToString();
                        message.Clear();
                        // Binary messages are decoded like text but are then dropped.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            this.OnEvent(this.MessageReceived, new MessageEventArgs(text));
                        }
                    }
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // Errors are reported only for the current socket that Disconnect has not aborted;
                // an abort or a replaced socket ends the loop quietly.
                if (this.socket == webSocket && webSocket.State != WebSocketState.Aborted)
                {
                    this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(ex));
                }
            }

            this.logger.LogDebug(Resources.ClientDisconnected);
            // Raised whenever the loop ends, also after a normal close, so the protocol always
            // clears its registration flag.
            this.OnEvent(this.Disconnected, EventArgs.Empty);
        }

        private void OnEvent<T>(EventHandler<T> handler, T eventArgs) where T : EventArgs
        {
            // The local copy keeps an unsubscribe between the null check and the call from leaving
            // a null delegate.
            var handlerThreadSafeCopy = handler;

            if (handlerThreadSafeCopy != null)
            {
                handlerThreadSafeCopy(this, eventArgs);
            }
        }
    }
}
