/*
 * Exercises GdsClientProtocol over a fake connection that records the frames sent and lets the
 * test feed incoming ones. Frames have the form command#json. The tests parse what the protocol
 * sends and answer with response frames that carry the same request_id. The constructor wires
 * every protocol event into a blocking collection as a string, so the order of events can be
 * asserted. Most tests call Register first, because a request before registration throws
 * GdsServerException at once.
 */
namespace LogicModule.Tests.GdsClient
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using LogicModule.GdsClient;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class GdsClientProtocolTests
    {
        /// <summary>
        /// Bounds each wait on a collection, so a missing frame or event fails the test instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly FakeConnection connection = new FakeConnection();
        private readonly GdsClientProtocol protocol;
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public GdsClientProtocolTests()
        {
            // With 2 here, two outstanding requests are accepted and a third is refused, as the
            // full-queue test shows.
            this.protocol = new GdsClientProtocol(new Logger(), this.connection, "LogicEngine", 2);
            this.protocol.Registered += (s, e) => this.events.Add("Registered");
            this.protocol.StateChanged += (s, e) => this.events.Add("StateChanged:" + e.State);
            this.protocol.ConfigurationChanged += (s, e) => this.events.Add("ConfigurationChanged");
            this.protocol.LoggingChanged += (s, e) => this.events.Add("LoggingChanged:" + e.LogLevel);
            this.protocol.ValueChanged += (s, e) => this.events.Add("ValueChanged:" + e.Id + "=" + e.Value);
        }

        [Fact]
        public void RegistersOnConnectAndRaisesRegisteredOnce()
        {
            // Before registration, the request fails at the moment of the call, not through a
            // faulted task.
            Assert.IsType<GdsServerException>(Record.Exception(() => { this.protocol.GetAppValueAsync("key"); }));

            // Connects twice. Each connect sends register and raises both state changes, but
            // Registered is raised only after the first one.
            for (var i = 0; i < 2; i++)
            {
                this.connection.Connect(new Uri("ws://127.0.0.1:1/"));
                var register = this.connection.Next("register");
                Assert.Equal("LogicEngine", (string)register["app"]);
                this.Reply(register, "register", true);
                Assert.Equal("StateChanged:TryingToConnect", this.NextEvent());
                Assert.Equal("StateChanged:ConnectedToGds", this.NextEvent());
                if (i == 0)
                {
                    Assert.Equal("Registered", this.NextEvent());
                }
            }

            // No extra event arrives within 200 ms, so the second registration raised no
            // Registered.
            Assert.False(this.events.TryTake(out _, 200));
        }

        [Fact]
        public async Task MatchesResponsesByRequestId()
        {
            this.Register();
            var id = this.protocol.GetIdFromUrn("urn:a");
            var value = this.protocol.GetValueAsync(5);
            var getId = this.connection.Next("get_id");
            var getValue = this.connection.Next("get_value");
            Assert.Equal("urn:a", (string)getId["urn"]);
            Assert.Equal(5, (int)getValue["id"]);

            // The replies come in the reverse order of the requests, and each task still gets its
            // own result, because responses are matched by request_id and not by order.
            this.Reply(getValue, "get_value", 42);
            this.Reply(getId, "get_id", 5);

            Assert.Equal(5, await id);
            Assert.Equal(42L, await value);
        }

        /// <summary>
        /// Cases: an error with a hint appears in the message together with the hint; a plain
        /// error; a null error on a set_value response gives a message that names the command; a
        /// response with no error token at all. The command in the response can differ from the
        /// request, since matching is by request_id.
        /// </summary>
        [Theory]
        [InlineData("get_value", "\"error\":\"unknown datapoint\",\"hint\":\"id 5\"", "unknown datapoint\" with hint \"id 5")]
        [InlineData("get_value", "\"error\":\"busy\"", "busy")]
        [InlineData("set_value", "\"error\":null", "set_value")]
        [InlineData("get_value", "\"result\":1", "no error token")]
        public async Task FailedResponseFaultsTheTaskWithGdsServerException(string command, string tokens, string expected)
        {
            this.Register();
            var value = this.protocol.GetValueAsync(5);
            var request = this.connection.Next("get_value");

            // Built by hand so that the error token can be chosen; Reply always sends a null
            // error.
            this.connection.Feed("response#{\"request_id\":" + request["request_id"] + ",\"command\":\"" + command + "\"," + tokens + "}");

            var exception = await Assert.ThrowsAsync<GdsServerException>(() => value);
            Assert.Contains(expected, exception.Message);
        }

        [Fact]
        public async Task UnansweredRequestIsCancelledAfterTheTimeOut()
        {
            this.Register();
            // With a 100 ms timeout, the unanswered request ends as cancelled rather than faulted.
            this.protocol.RequestTimeout = TimeSpan.FromMilliseconds(100);

            var value = this.protocol.GetValueAsync("urn:a");

            // WhenAny with a 5 s delay limits the wait; getting the value task back means it
            // finished first.
            Assert.Same(value, await Task.WhenAny(value, Task.Delay(Wait)));
            Assert.True(value.IsCanceled);
        }

        [Fact]
        public void FullQueueRefusesUntilAResponseArrives()
        {
            this.Register();
            // These two requests fill the queue of two, and both are sent.
            this.protocol.SetAppValueAsync("a", "1");
            this.protocol.DeleteAppValueAsync("b");
            var setAppValue = this.connection.Next("set_app_value");
            this.connection.Next("delete_app_value");

            Assert.IsType<GdsServerException>(Record.Exception(() => { this.protocol.SetValueAsync(1, true); }));

            // One response frees a slot, so the next request is accepted and sent.
            this.Reply(setAppValue, "set_app_value", null);
            this.protocol.SetValueAsync(1, true);
            Assert.True((bool)this.connection.Next("set_value")["value"]);
        }

        [Fact]
        public void ValueNotificationRaisesValueChangedWithTheAddress()
        {
            // No registration is needed, because notifications are handled as they arrive.
            this.connection.Feed("event.value#{\"id\":5,\"urn\":\"urn:a\",\"value\":3.5}");

            Assert.Equal("ValueChanged:urn:a=3.5", this.NextEvent());
        }

        [Theory]
        [InlineData("event.configuration#{}", "ConfigurationChanged")]
        [InlineData("event.logging#{\"syslog_severity\":7}", "LoggingChanged:7")]
        [InlineData("event.state#{\"state\":\"AppDataResetBegin\"}", "StateChanged:AppDataResetBegin")]
        public void GdsEventsRaiseTheirEvents(string frame, string expected)
        {
            this.connection.Feed(frame);

            Assert.Equal(expected, this.NextEvent());
        }

        [Fact]
        public void NodeStateRequestIsAnsweredFromTheFunction()
        {
            this.protocol.GetNodeStatesFunction = () => new List<object> { new { Id = "n1", Enabled = true } };

            // A request coming from the server: the protocol answers with a response frame built
            // from GetNodeStatesFunction, with a null error.
            this.connection.Feed("get_node_states#{\"request_id\":9}");

            var response = this.connection.Next("response");
            Assert.Equal(9, (int)response["request_id"]);
            Assert.Equal("get_node_states", (string)response["command"]);
            Assert.Equal(JTokenType.Null, response["error"].Type);
            Assert.Equal("n1", (string)response["result"][0]["Id"]);
        }

        [Fact]
        public async Task LicensesCarryTheirExpiryDateAndAnUnreadableDateIsNoLicense()
        {
            this.Register();
            var getLicenses = this.protocol.GetLicenses();
            var request = this.connection.Next("get_licenses");

            // Three entries: a readable date is parsed, an unreadable date drops the entry, and a
            // missing date keeps the licence with a null ValidTo.
            this.Reply(request, "get_licenses", JObject.Parse("{\"a\":{\"license_expiry_date\":\"2030-01-02\"},\"b\":{\"license_expiry_date\":\"soon\"},\"c\":{}}"));

            var licenses = await getLicenses;
            Assert.Equal(new DateTime(2030, 1, 2), licenses["a"].ValidTo);
            Assert.False(licenses.ContainsKey("b"));
            Assert.Null(licenses["c"].ValidTo);
        }

        /// <summary>
        /// Connects, answers register with success, and skips the state events until Registered
        /// arrives.
        /// </summary>
        private void Register()
        {
            this.connection.Connect(new Uri("ws://127.0.0.1:1/"));
            this.Reply(this.connection.Next("register"), "register", true);
            while (this.NextEvent() != "Registered")
            {
            }
        }

        /// <summary>
        /// Answers a sent request with a success response that echoes its request_id, then feeds it
        /// back to the protocol.
        /// </summary>
        private void Reply(JObject request, string command, JToken result)
        {
            var response = new JObject { ["request_id"] = request["request_id"], ["command"] = command, ["error"] = null, ["result"] = result };
            this.connection.Feed("response#" + response);
        }

        private string NextEvent()
        {
            string next;
            Assert.True(this.events.TryTake(out next, Wait), "no event");
            return next;
        }

        /// <summary>
        /// Send queues each frame for Next, and Feed raises MessageReceived on the test thread, so
        /// a fed frame is processed before Feed returns. Connect(Uri) raises Disconnected before
        /// Connected, as a reconnect would. The other Connect overloads throw, and ErrorOccurred
        /// ignores its subscribers.
        /// </summary>
        private sealed class FakeConnection : IGdsConnection
        {
            private readonly BlockingCollection<string> sent = new BlockingCollection<string>();

            public event EventHandler<EventArgs> Connected;

            public event EventHandler<EventArgs> Disconnected;

            public event EventHandler<ErrorEventArgs> ErrorOccurred
            {
                add { }
                remove { }
            }

            public event EventHandler<MessageEventArgs> MessageReceived;

            /// <summary>
            /// Takes the next sent frame, checks its command prefix, and parses the JSON after the
            /// '#'.
            /// </summary>
            public JObject Next(string command)
            {
                string frame;
                Assert.True(this.sent.TryTake(out frame, Wait), "nothing sent");
                Assert.StartsWith(command + "#", frame);
                return JObject.Parse(frame.Substring(command.Length + 1));
            }

            public void Feed(string frame)
            {
                this.MessageReceived(this, new MessageEventArgs(frame));
            }

            public void Connect(string host, int port)
            {
                throw new NotSupportedException();
            }

            public void Connect(string host, int port, bool secure, string user, string password)
            {
                throw new NotSupportedException();
            }

            public void Connect(Uri uri)
            {
                this.Disconnected?.Invoke(this, EventArgs.Empty);
                this.Connected(this, EventArgs.Empty);
            }

            public void Connect(Uri uri, string basicAuthorization)
            {
                throw new NotSupportedException();
            }

            public void Disconnect()
            {
            }

            public void Send(string message)
            {
                this.sent.Add(message);
            }

            public void Dispose()
            {
            }
        }
    }
}
