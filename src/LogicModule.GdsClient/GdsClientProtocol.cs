/*
 * Turns typed calls into GDS request frames and completes each returned task when the matching
 * response frame comes back. SendRequest stamps the body with an incrementing request_id and parks
 * a PendingRequest in a locked dictionary. OnMessageReceived splits each incoming frame at its
 * first '#' and sends responses to OnResponse; other known commands go to events or to Answer, and
 * unknown ones are dropped. A pending entry leaves the dictionary only through TakePendingRequest,
 * so the response, the timeout or a failed send settles it, whichever comes first. Requests and
 * posts are refused until the register request sent from OnConnected succeeds, and a disconnect
 * clears that flag again.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The GDS protocol on top of an <see cref="IGdsConnection"/>. Every frame is 'command#json'. A request carries a
    /// 'request_id' and is answered by a 'response' frame with the same 'request_id', the 'command', an 'error' token
    /// (null on success, else the error and maybe a 'hint') and the 'result'. Frames of the GDS named 'event.*' are
    /// notifications; the GDS's own requests are answered with 'response' frames as well.
    /// </summary>
    public class GdsClientProtocol : IGdsClientProtocol
    {
        /// <summary>
        /// Incoming frames are split at the first occurrence only, so the JSON part may itself
        /// contain '#'.
        /// </summary>
        private const char Spacer = '#';
        private const int DefaultTimeOutSeconds = 10;
        private const string CommandResponse = "response";
        private const string CommandRegister = "register";
        private const string CommandGetNodeStates = "get_node_states";
        private const string CommandGetLoadedNodes = "get_loaded_nodes";
        private const string CommandGetNodePackages = "get_node_packages";
        /// <summary>
        /// SetDeviceConfigAsync sends this text in place of a null value or int.MaxValue.
        /// </summary>
        private const string StopValue = "STOPP";

        private readonly ILogger logger;
        private readonly IGdsConnection connection;
        private readonly string applicationName;
        /// <summary>
        /// Upper bound on requests awaiting an answer at the same time; with 0, every request,
        /// register included, fails with QueueFull.
        /// </summary>
        private readonly int queueCount;
        /// <summary>
        /// Keyed by request_id and guarded by locking the dictionary itself, because caller
        /// threads, the receive thread and timer callbacks all touch it.
        /// </summary>
        private readonly Dictionary<int, PendingRequest> pendingRequests = new Dictionary<int, PendingRequest>();
        /// <summary>
        /// Changed only inside the pendingRequests lock and pre-incremented, so the first request
        /// gets id 1.
        /// </summary>
        private int lastRequestId;
        /// <summary>
        /// Volatile because the registration continuation and the Disconnected handler write it
        /// while any caller thread reads it.
        /// </summary>
        private volatile bool isRegistered;
        /// <summary>
        /// Makes Registered fire only on the first successful registration; after a reconnect, only
        /// StateChanged reports ConnectedToGds.
        /// </summary>
        private bool wasRegistered;

        public GdsClientProtocol(ILogger logger, IGdsConnection connection, string applicationName, int queueCount)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            this.logger = logger;
            this.connection = connection;
            this.applicationName = applicationName;
            this.queueCount = queueCount;
            // Default of 10 seconds; a request still unanswered after that has its task cancelled.
            this.RequestTimeout = TimeSpan.FromSeconds(DefaultTimeOutSeconds);

            // Subscribing here ties the registration state to the connection: each Connected
            // starts a new register request.
            connection.Connected += this.OnConnected;
            // Only the flag is reset on a drop; requests still pending stay in the dictionary
            // until a response or their timeout removes them.
            connection.Disconnected += (sender, args) => this.isRegistered = false;
            connection.ErrorOccurred += (sender, args) => this.OnError(args.Exception);
            connection.MessageReceived += this.OnMessageReceived;
        }

        public event EventHandler<EventArgs> Registered;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public event EventHandler<EventArgs> ConfigurationChanged;

        public event EventHandler<LoggingChangeEventArgs> LoggingChanged;

        public event EventHandler<StateChangeEventArgs> StateChanged;

        public event EventHandler<ValueEventArgs> ValueChanged;

        /// <summary>
        /// Called on the connection's receive thread when the GDS sends get_node_states; left null,
        /// the GDS is answered with an empty array.
        /// </summary>
        public Func<IList<object>> GetNodeStatesFunction { get; set; }

        public Func<IList<object>> GetLoadedNodesFunction { get; set; }

        public Func<IList<object>> GetNodePackagesFunction { get; set; }

        /// <summary>
        /// Sent as 'loaded_time' by ReportConfigurationState; null goes out as JSON null.
        /// </summary>
        public DateTime? LoadedTime { get; set; }

        /// <summary>
        /// Gets or sets the time after which an unanswered request is cancelled.
        /// </summary>
        internal TimeSpan RequestTimeout { get; set; }

        public Task<object> GetConfigurationAsync(string constraints)
        {
            // The result token is handed back unconverted, boxed as object.
            return Then(this.Request("get_configuration", new JObject { ["constraints"] = constraints }), result =>
            {
                this.logger.LogDebug(Resources.ReceivedConfiguration);
                return (object)result;
            });
        }

        public Task<string> GetAppConfigurationAsync(string appName)
        {
            // The explicit JToken-to-string cast turns a JSON null result into null.
            return Then(this.Request("get_app_configuration", new JObject { ["app"] = appName }), result => (string)result);
        }

        public Task<string> GetAppValueAsync(string key)
        {
            return Then(this.Request("get_app_value", new JObject { ["key"] = key }), result => (string)result);
        }

        public Task SetAppValueAsync(string key, string value)
        {
            this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.SetAppValue, key, value));
            // The returned task only tells success or failure; its result token is discarded.
            return this.Request("set_app_value", new JObject { ["key"] = key, ["value"] = value });
        }

        public Task DeleteAppValueAsync(string key)
        {
            this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.DeleteAppValue, key));
            return this.Request("delete_app_value", new JObject { ["key"] = key });
        }

        /// <summary>
        /// All pairs go into one set_device_config request; an ArgumentNullException for null
        /// values is thrown before anything is sent.
        /// </summary>
        public Task SetDeviceConfigAsync(IDictionary<string, object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            var config = new JObject();
            foreach (var pair in values)
            {
                // JToken.FromObject does not accept null, so null is swapped for StopValue first;
                // e.g. {"speed": int.MaxValue} is sent as "speed":"STOPP".
                var value = pair.Value == null || (pair.Value is int && (int)pair.Value == int.MaxValue) ? StopValue : pair.Value;
                this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.SetDeviceConfig, pair.Key, value));
                config[pair.Key] = JToken.FromObject(value);
            }

            return this.Request("set_device_config", new JObject { ["values"] = config });
        }

        public Task<string> GetDeviceConfigValueAsync(string key)
        {
            // Asks for a one-element key list and reads that key from the result object; a key the
            // GDS leaves out yields null.
            return Then(this.Request("get_device_config", new JObject { ["keys"] = new JArray(key) }), result => (string)result[key]);
        }

        public Task<IDictionary<string, string>> GetDeviceConfigValuesAsync(ICollection<string> keys)
        {
            // Every value of the result object must convert to string, or the returned task
            // faults.
            return Then(this.Request("get_device_config", new JObject { ["keys"] = new JArray(keys) }), result => (IDictionary<string, string>)result.ToObject<Dictionary<string, string>>());
        }

        public Task<int> GetIdFromUrn(string value)
        {
            return Then(this.Request("get_id", new JObject { ["urn"] = value }), result =>
            {
                // A result that is not an integer makes this cast throw, which faults the returned
                // task.
                var id = (int)result;
                this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.ReceivedIdForUrn, id, value));
                return id;
            });
        }

        public Task<object> GetValueAsync(string id)
        {
            return this.GetValue(id);
        }

        public Task<object> GetValueAsync(int id)
        {
            return this.GetValue(id);
        }

        public Task SetValueAsync(string id, object value)
        {
            return this.SetValue(id, value);
        }

        public Task SetValueAsync(int id, object value)
        {
            return this.SetValue(id, value);
        }

        public void Log(GdsLogLevel level, string message, bool gdsSyslog)
        {
            // Lines logged before the registration stay in the local log only.
            if (!this.isRegistered)
            {
                return;
            }

            // The level goes out as the enum's integer value; 'syslog' tells the GDS whether to
            // pass the line to its syslog.
            this.Post("log", new JObject { ["level"] = (int)level, ["message"] = message, ["syslog"] = gdsSyslog });
        }

        public void Log(GdsLogLevel level, string message)
        {
            this.Log(level, message, false);
        }

        public void ReportConfigurationState(bool success, string message)
        {
            this.logger.LogDebug(Resources.ReportConfigurationState);
            // Unlike Log, this goes through Post without its own check, so calling it before
            // registration throws GdsServerException.
            this.Post("configuration_state", new JObject { ["success"] = success, ["message"] = message, ["loaded_time"] = this.LoadedTime });
        }

        public Task SetEventTypeAsync(EventType eventType)
        {
            this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.SetEventTypeToItems, eventType));
            // Selecting an event type sends an empty item list.
            return this.Request("set_event_type", new JObject { ["event_type"] = eventType.ToString(), ["items"] = new JArray() });
        }

        public Task SetEventTypeAsync(IEnumerable<string> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // An explicit item list is sent together with EventType.None.
            return this.Request("set_event_type", new JObject { ["event_type"] = EventType.None.ToString(), ["items"] = new JArray(items.ToArray()) });
        }

        public void SendApplicationEvent(object message)
        {
            // ToToken lets a null message go out as JSON null instead of throwing.
            this.Post("event.application", new JObject { ["message"] = ToToken(message) });
        }

        public Task<IDictionary<string, License>> GetLicenses()
        {
            return Then(this.Request("get_licenses", new JObject()), result =>
            {
                this.logger.LogDebug(Resources.ReceivedLicenses);
                IDictionary<string, License> licenses = new Dictionary<string, License>();
                // A result that is not a JSON object makes this cast throw and faults the task.
                foreach (var property in ((JObject)result).Properties())
                {
                    // Dates arrive as raw text because Parse turns off date parsing; a missing
                    // field gives null, which becomes a non-expiring license.
                    var expiry = (string)property.Value["license_expiry_date"];
                    DateTime validTo;
                    if (expiry == null)
                    {
                        licenses[property.Name] = new License(null);
                    }
                    else if (DateTime.TryParse(expiry, CultureInfo.InvariantCulture, DateTimeStyles.None, out validTo))
                    {
                        licenses[property.Name] = new License(validTo);
                    }
                    else
                    {
                        // A package whose date cannot be parsed is left out of the returned
                        // dictionary, so it may hold fewer entries than the GDS sent.
                        this.logger.LogWarning(Resources.InvalidExpiryDate);
                    }
                }

                return licenses;
            });
        }

        public Task<bool> RefreshLicenses()
        {
            return Then(this.Request("refresh_licenses", new JObject()), result => (bool)result);
        }

        /// <summary>
        /// Because the conversion runs inside this async method, a failing cast faults the returned
        /// task instead of reaching the caller. A request cancelled by its timeout makes the
        /// returned task cancelled as well.
        /// </summary>
        private static async Task<T> Then<T>(Task<JToken> request, Func<JToken, T> convert)
        {
            return convert(await request.ConfigureAwait(false));
        }

        private static JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        /// <summary>
        /// A primitive token is unwrapped to its CLR value (Newtonsoft stores integers as long,
        /// JSON null as null); arrays and objects stay JTokens.
        /// </summary>
        private static object ToObject(JToken token)
        {
            var value = token as JValue;
            return value != null ? value.Value : token;
        }

        private static JObject Parse(string json)
        {
            // DateParseHandling.None keeps date-like strings as strings, so casts and TryParse see
            // the text exactly as sent.
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                // Empty text or a top-level value that is not an object throws a
                // JsonReaderException, a JsonException caught by OnMessageReceived.
                return JObject.Load(reader);
            }
        }

        private Task<object> GetValue(object id)
        {
            return Then(this.Request("get_value", new JObject { ["id"] = JToken.FromObject(id) }), result =>
            {
                this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.ReceivedValue, result));
                return ToObject(result);
            });
        }

        private Task SetValue(object id, object value)
        {
            this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.SetValue, id, value));
            return this.Request("set_value", new JObject { ["id"] = JToken.FromObject(id), ["value"] = ToToken(value) });
        }

        /// <summary>
        /// Fire and forget: no request_id is added and no response is awaited; exceptions from Send
        /// reach the caller.
        /// </summary>
        private void Post(string command, JObject body)
        {
            if (!this.isRegistered)
            {
                throw new GdsServerException(Resources.NotRegistered);
            }

            this.connection.Send(command + Spacer + body.ToString(Formatting.None));
        }

        /// <summary>
        /// The registration check throws synchronously, so public async methods fail before
        /// returning a task when not registered.
        /// </summary>
        private Task<JToken> Request(string command, JObject body)
        {
            if (!this.isRegistered)
            {
                throw new GdsServerException(Resources.NotRegistered);
            }

            return this.SendRequest(command, body);
        }

        /// <summary>
        /// Skips the registration check so OnConnected can send the register request itself.
        /// </summary>
        private Task<JToken> SendRequest(string command, JObject body)
        {
            var request = new PendingRequest(command);
            int requestId;
            lock (this.pendingRequests)
            {
                if (this.pendingRequests.Count >= this.queueCount)
                {
                    // Thrown before an id is reserved, so a refused request leaves no trace.
                    throw new GdsServerException(Resources.QueueFull);
                }

                requestId = ++this.lastRequestId;
                this.pendingRequests.Add(requestId, request);
            }

            // The id is written into the caller's body after the lock is released; each call
            // builds a new body, so nothing is shared.
            body["request_id"] = requestId;
            // TimeOut is set before Send, so OnResponse, which disposes it, finds it set even if
            // the answer comes back at once.
            request.TimeOut = new CancellationTokenSource(this.RequestTimeout);
            request.TimeOut.Token.Register(() => this.OnTimeOut(requestId));
            try
            {
                this.connection.Send(command + Spacer + body.ToString(Formatting.None));
            }
            catch
            {
                // Removing the entry keeps a failed send from taking a queue slot; when the timer
                // fires later it finds nothing and does nothing.
                this.TakePendingRequest(requestId);
                throw;
            }

            return request.Source.Task;
        }

        /// <summary>
        /// Removal is atomic under the lock and returns null once the entry is gone, so a response
        /// and a timeout that race settle the task only once.
        /// </summary>
        private PendingRequest TakePendingRequest(int requestId)
        {
            PendingRequest request;
            lock (this.pendingRequests)
            {
                if (this.pendingRequests.TryGetValue(requestId, out request))
                {
                    this.pendingRequests.Remove(requestId);
                }
            }

            return request;
        }

        /// <summary>
        /// Runs on the timer's thread; cancelling makes awaiting callers see a
        /// TaskCanceledException, and the log line shows the timeout in seconds, e.g. 10.
        /// </summary>
        private void OnTimeOut(int requestId)
        {
            var request = this.TakePendingRequest(requestId);
            if (request != null)
            {
                this.logger.LogWarning(string.Format(CultureInfo.InvariantCulture, Resources.TimeOut, this.RequestTimeout.TotalSeconds));
                request.Source.TrySetCanceled();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "A failed registration is reported by ErrorOccurred.")]
        private void OnConnected(object sender, EventArgs eventArgs)
        {
            this.OnEvent(this.StateChanged, new StateChangeEventArgs(StateChange.TryingToConnect));
            try
            {
                // The continuation runs on the thread pool, not on the receive thread that
                // delivers the response.
                this.SendRequest(CommandRegister, new JObject { ["app"] = this.applicationName }).ContinueWith(this.OnRegistered, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                // A synchronous failure, such as a full queue or a failed send, is reported
                // through ErrorOccurred.
                this.OnError(ex);
            }
        }

        private void OnRegistered(Task<JToken> registration)
        {
            if (registration.Status != TaskStatus.RanToCompletion)
            {
                // A faulted registration reports its first inner exception; a timed-out one has no
                // exception, so a TaskCanceledException is built for it.
                this.OnError(registration.Exception != null ? registration.Exception.InnerException : new TaskCanceledException(registration));
                return;
            }

            // The result of the register answer is not read. The flag is set before the events are
            // raised, so their handlers can already send requests.
            this.isRegistered = true;
            this.logger.LogInfo(Resources.GdsServerRegistered);
            this.OnEvent(this.StateChanged, new StateChangeEventArgs(StateChange.ConnectedToGds));
            if (!this.wasRegistered)
            {
                this.wasRegistered = true;
                this.OnEvent(this.Registered, EventArgs.Empty);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "not catching would stop the receiving thread of the connection")]
        private void OnMessageReceived(object sender, MessageEventArgs messageEventArgs)
        {
            var frame = messageEventArgs.Message;
            this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.MessageReceived, frame));

            // E.g. 'response#{"request_id":3,...}' splits into the command 'response' and the JSON
            // that follows.
            var spacer = frame.IndexOf(Spacer);
            if (spacer < 0)
            {
                this.OnError(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidFrameNotJson, frame)));
                return;
            }

            var command = frame.Substring(0, spacer);
            JObject body;
            try
            {
                body = Parse(frame.Substring(spacer + 1));
            }
            catch (JsonException ex)
            {
                this.OnError(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.MalformedJson, frame, ex.Message)));
                return;
            }

            try
            {
                switch (command)
                {
                    case CommandResponse:
                        this.OnResponse(body, frame);
                        break;
                    case "event.value":
                        var urn = (string)body["urn"];
                        var value = ToObject(body["value"]);
                        this.logger.LogDebug(string.Format(CultureInfo.InvariantCulture, Resources.ValueEvent, urn, value));
                        this.OnEvent(this.ValueChanged, new ValueEventArgs(urn, value));
                        break;
                    case "event.configuration":
                        this.logger.LogDebug(Resources.ConfigurationReceived);
                        this.OnEvent(this.ConfigurationChanged, EventArgs.Empty);
                        break;
                    case "event.logging":
                        // A missing or non-integer 'syslog_severity' makes this cast throw; the
                        // catch below reports it as a parser error.
                        this.OnEvent(this.LoggingChanged, new LoggingChangeEventArgs((int)body["syslog_severity"]));
                        break;
                    case "event.state":
                        // Enum.Parse is case-sensitive here; an unknown state name throws and is
                        // reported through the catch below.
                        this.OnEvent(this.StateChanged, new StateChangeEventArgs((StateChange)Enum.Parse(typeof(StateChange), (string)body["state"])));
                        break;
                    case CommandGetNodeStates:
                        this.Answer(command, body, this.GetNodeStatesFunction);
                        break;
                    case CommandGetLoadedNodes:
                        this.Answer(command, body, this.GetLoadedNodesFunction);
                        break;
                    case CommandGetNodePackages:
                        this.Answer(command, body, this.GetNodePackagesFunction);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.OnError(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.ResponseParserError, frame, ex.Message)));
            }
        }

        private void OnResponse(JObject body, string frame)
        {
            // A response without an integer request_id cannot be matched to any pending request,
            // so it goes to ErrorOccurred instead.
            var requestId = body["request_id"];
            if (requestId == null || requestId.Type != JTokenType.Integer)
            {
                this.OnError(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.ReceivedErrorResponseWithoutRequestId, frame)));
                return;
            }

            var request = this.TakePendingRequest((int)requestId);
            if (request == null)
            {
                // The request has already timed out or failed to send, so the late answer is
                // dropped without a report.
                return;
            }

            // Disposing the source stops its timer so it no longer cancels the request; the entry
            // is already removed anyway.
            request.TimeOut.Dispose();
            var command = (string)body["command"];
            JToken error;
            if (command != request.Command)
            {
                request.Source.TrySetException(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.ReceivedWrongCommand, command, request.Command)));
            }
            else if (!body.TryGetValue("error", out error))
            {
                request.Source.TrySetException(new GdsServerException(string.Format(CultureInfo.InvariantCulture, Resources.ReceivedResponseWithoutErrorToken, frame)));
            }
            else if (error.Type != JTokenType.Null && error.ToString().Length > 0)
            {
                var hint = (string)body["hint"];
                var message = string.IsNullOrEmpty(hint)
                    ? string.Format(CultureInfo.InvariantCulture, Resources.ReceivedError, error)
                    : string.Format(CultureInfo.InvariantCulture, Resources.ReceivedErrorWithHint, error, hint);
                this.logger.LogDebug(message);
                request.Source.TrySetException(new GdsServerException(message));
            }
            else
            {
                // A missing 'result' passes a null token to the Then converter.
                request.Source.TrySetResult(body["result"]);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The error goes back to the GDS.")]
        private void Answer(string command, JObject body, Func<IList<object>> function)
        {
            var response = new JObject { ["request_id"] = body["request_id"], ["command"] = command, ["error"] = null };
            try
            {
                response["result"] = function == null ? new JArray() : JToken.FromObject(function());
            }
            catch (Exception ex)
            {
                // On failure, 'result' is absent and 'error' holds the exception message.
                response["error"] = ex.Message;
            }

            // An exception from Send here escapes to the catch in OnMessageReceived.
            this.connection.Send(CommandResponse + Spacer + response.ToString(Formatting.None));
        }

        /// <summary>
        /// Called from the receive thread, timer callbacks and the registration continuation, so
        /// ErrorOccurred handlers run on any of them.
        /// </summary>
        private void OnError(Exception exception)
        {
            this.logger.LogDebug(exception.Message);
            this.OnEvent(this.ErrorOccurred, new ErrorEventArgs(exception));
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

        private sealed class PendingRequest
        {
            public PendingRequest(string command)
            {
                this.Command = command;
                // RunContinuationsAsynchronously keeps the callers' continuations from running on
                // the receive thread or timer thread inside TrySetResult.
                this.Source = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            public string Command { get; private set; }

            public TaskCompletionSource<JToken> Source { get; private set; }

            /// <summary>
            /// Set by SendRequest right after the entry is added, and disposed by OnResponse.
            /// </summary>
            public CancellationTokenSource TimeOut { get; set; }
        }
    }
}
