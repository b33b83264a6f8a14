/*
 * Talks to the local watchdog over an IIpcConnection using colon-separated text commands. Callers
 * send register, unregister, status and heartbeat messages, all built by Send. A background thread
 * started in the constructor loops on Receive and hands each non-empty message to Parse. Parse
 * turns replies into ResponseReceived and requests into HeartbeatRequested or HaltRequested, and
 * answers requests on the same connection. Handlers run on that background thread, and failures
 * surface through ErrorOccurred rather than as exceptions.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This is the implementation of the IpcClient
    /// </summary>
    public class IpcClient : IIpcClient
    {
        private const string CommandRegister = "register";
        private const string CommandUnregister = "unregister";
        private const string CommandHeartbeat = "heartbeat";
        private const string CommandStatus = "status";
        private const string CommandHalt = "halt";
        /// <summary>
        /// Outgoing messages carry the versioned prefix; Parse only matches the unversioned one and
        /// reads the version as the first token.
        /// </summary>
        private const string SelsatiaIpcPrefix = "selsatia:ipc:";
        private const string SelsatiaIpcPrefixWithVersion = SelsatiaIpcPrefix + "1.0:";
        /// <summary>
        /// Replies from the watchdog arrive without the prefix and end in a NUL character, so Parse
        /// compares them whole, terminator included.
        /// </summary>
        private const string StateOk = "OK\0";
        private const string StateError = "ERROR\0";
        private const string StateUnhandled = "UNHANDLED\0";
        private const string ThreadName = "Watchdog Receive Thread";

        #region fields

        private readonly int processId;
        private readonly int applicationId;
        private readonly IIpcConnection connection;
        private readonly Thread readThread;

        #endregion

        #region Constructor, Destructor

        /// <summary>
        /// The receive thread starts here, before any handler can be attached; a message that
        /// arrives before that raises no event, though heartbeat and halt requests are still
        /// answered.
        /// </summary>
        public IpcClient(IIpcConnection connection, int applicationId)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            this.processId = Process.GetCurrentProcess().Id;
            this.connection = connection;
            this.applicationId = applicationId;

            this.readThread = new Thread(this.ReceiveLoop) { IsBackground = true, Name = ThreadName };
            this.readThread.Start();
        }

        #endregion

        #region EventHandling

        /// <summary>
        /// Raised when an error occurs during the communication with the watchdog.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Raised when a response message from the watchdog was received.
        /// </summary>
        public event EventHandler<ResponseEventArgs> ResponseReceived;

        /// <summary>
        /// Raised when the watchdog requests a response to a heartbeat message.
        /// </summary>
        public event EventHandler<EventArgs> HeartbeatRequested;

        /// <summary>
        /// Raised when the watchdog requests the logic module to halt.
        /// </summary>
        public event EventHandler<EventArgs> HaltRequested;

        #endregion

        /// <summary>
        /// This sends a register message to the watchdog
        /// </summary>
        public void Register()
        {
            // The listener port tells the watchdog where to reach this module: with applicationId
            // 5 over IpcConnection the message is "selsatia:ipc:1.0:register:5:1905".
            this.Send(CommandRegister, this.applicationId, this.connection.ListenerPort);
        }

        public void Unregister()
        {
            this.Send(CommandUnregister, this.applicationId);
        }

        public void ReportStatus(IpcStatus state)
        {
            // The enum's numeric value is sent, so Ok becomes 1 and Error becomes -1:
            // "selsatia:ipc:1.0:status:1:5:1234" for application 5 in process 1234.
            this.Send(CommandStatus, (int)state, this.applicationId, this.processId);
        }

        public void HeartbeatResponse()
        {
            this.Send(CommandHeartbeat, this.applicationId, this.processId);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The connection is disposed first, so a pending Receive can end with
        /// ObjectDisposedException, then the thread is aborted and waited on for at most 200 ms.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.connection.Dispose();
                this.readThread.Abort();
                this.readThread.Join(200);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Error handling should be uniform over the class implementation, see ReceiveLoop()")] 
        private void Send(string command, params object[] args)
        {
            // Each argument is appended after a colon using its default string form, giving
            // "prefix:1.0:command:arg1:arg2".
            var message = new StringBuilder(SelsatiaIpcPrefixWithVersion);
            message.Append(command);

            foreach (var arg in args)
            {
                message.Append(":");
                message.Append(arg);
            }

            var messageString = message.ToString();

            // Send failures are reported through ErrorOccurred and never reach the caller.
            try
            {
                this.connection.Send(messageString);
            }
            catch (Exception ex)
            {
                this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(ex));
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "not catching would stop receiving thread")]
        private void ReceiveLoop()
        {
            // The loop only ends through the ObjectDisposedException branch; any other exception
            // is reported and receiving continues.
            while (true)
            {
                try
                {
                    var message = this.connection.Receive();

                    if (!string.IsNullOrEmpty(message))
                    {
                        this.Parse(message);
                    }
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Timeouts are expected while waiting for traffic, so they are passed over
                    // without raising ErrorOccurred.
                    if (ex.ErrorCode != (int)System.Net.Sockets.SocketError.TimedOut)
                    {
                        this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(ex));
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(ex));
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "LogicModule.GdsClient.IIpcConnection.Send(System.String)", Justification = "States are not localized text.")]
        private void Parse(string message)
        {
            // Without the prefix the text must be one of the three NUL-terminated replies;
            // anything else is reported and answered with "ERROR\0".
            if (!message.StartsWith(SelsatiaIpcPrefix, StringComparison.Ordinal))
            {
                switch (message)
                {
                    case StateOk:
                        this.OnEvent(this.ResponseReceived, new ResponseEventArgs(IpcResponse.Ok));
                        break;
                    case StateError:
                        this.OnEvent(this.ResponseReceived, new ResponseEventArgs(IpcResponse.Error));
                        break;
                    case StateUnhandled:
                        this.OnEvent(this.ResponseReceived, new ResponseEventArgs(IpcResponse.Unhandled));
                        break;
                    default:
                        this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(new IpcException(Resources.IpcProtocolWrongPrefix, message)));
                        this.connection.Send(StateError);
                        break;
                }

                return;
            }

            // After the prefix is stripped, "selsatia:ipc:1.0:@heartbeat" splits into ["1.0",
            // "@heartbeat"], so tokens[0] is the version and tokens[1] the command.
            message = message.Substring(SelsatiaIpcPrefix.Length);
            var tokens = message.Split(':');

            // Fewer than two tokens means no command; the error is reported and the watchdog gets
            // "ERROR\0".
            if (tokens.Length < 2) //check for version and command
            {
                this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(new IpcException(Resources.IpcProtocolErrorMissingCommand, message)));
                this.connection.Send(StateError);
                return;
            }

            // if arguments start with '@' the '@' must be removed
            for (int i = 1; i < tokens.Length; i++)
            {
                // Starting at index 1 leaves the version untouched and removes a single leading
                // '@' from the command and each argument.
                if (tokens[i].StartsWith("@", StringComparison.Ordinal))
                {
                    tokens[i] = tokens[i].Substring(1);
                }
            }

            // Heartbeat and halt raise their events before "OK\0" is sent, so handlers finish
            // before the watchdog is acknowledged.
            switch (tokens[1])
            {
                case CommandHeartbeat:
                    this.OnEvent(this.HeartbeatRequested, EventArgs.Empty);
                    this.connection.Send(StateOk);
                    break;
                case CommandHalt:
                    this.OnEvent(this.HaltRequested, EventArgs.Empty);
                    this.connection.Send(StateOk);
                    break;
                default:
                    // Any other command, including register or status echoed back, is answered
                    // with "UNHANDLED\0" and raises no event.
                    this.connection.Send(StateUnhandled);
                    break;
            }
        }

        private void OnEvent<T>(EventHandler<T> handler, T eventArgs) where T : EventArgs
        {
            // When no handler is subscribed, nothing is invoked; otherwise this client is passed
            // as the sender.
            var handlerThreadSafeCopy = handler;

            if (handlerThreadSafeCopy != null)
            {
                handlerThreadSafeCopy(this, eventArgs);
            }
        }
    }
}
