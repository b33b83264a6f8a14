/*
 * Tests IpcClient against a fake connection that has an Incoming queue for replies and an Outgoing
 * queue for sent messages. The client reads Incoming through Receive and raises ResponseReceived,
 * HeartbeatRequested or ErrorOccurred, which the constructor collects into one blocking
 * collection. Disposing the test disposes the client. The fake's Dispose completes Incoming, so a
 * Receive blocked in Take ends with ObjectDisposedException instead of waiting forever.
 */
namespace LogicModule.Tests.GdsClient
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using LogicModule.GdsClient;
    using Xunit;

    public sealed class IpcClientTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly FakeIpcConnection connection = new FakeIpcConnection();
        private readonly BlockingCollection<object> events = new BlockingCollection<object>();
        private readonly IpcClient client;

        public IpcClientTests()
        {
            // 13 appears as the id in both the register and the status messages.
            this.client = new IpcClient(this.connection, 13);
            this.client.ResponseReceived += (s, e) => this.events.Add(e.Response);
            this.client.HeartbeatRequested += (s, e) => this.events.Add("heartbeat");
            this.client.ErrorOccurred += (s, e) => this.events.Add(e.Exception);
        }

        public void Dispose()
        {
            this.client.Dispose();
        }

        [Fact]
        public void RegisterAndStatusGoOutWithPrefixIdAndPort()
        {
            this.client.Register();
            this.client.ReportStatus(IpcStatus.Ok);

            // Register carries the id 13 and the fake's listener port 1913; status sends Ok as 1,
            // followed by the id and the current process id.
            Assert.Equal("selsatia:ipc:1.0:register:13:1913", this.Sent());
            Assert.Equal("selsatia:ipc:1.0:status:1:13:" + Process.GetCurrentProcess().Id, this.Sent());
        }

        [Theory]
        [InlineData("OK\0", IpcResponse.Ok)]
        [InlineData("ERROR\0", IpcResponse.Error)]
        [InlineData("UNHANDLED\0", IpcResponse.Unhandled)]
        public void RepliesRaiseResponseReceived(string reply, IpcResponse expected)
        {
            this.connection.Incoming.Add(reply);

            Assert.Equal(expected, this.NextEvent());
        }

        [Fact]
        public void HeartbeatRequestIsRaisedAndAcknowledged()
        {
            // The heartbeat uses the same prefix as outgoing messages and is acknowledged with OK
            // followed by NUL.
            this.connection.Incoming.Add("selsatia:ipc:1.0:heartbeat");

            Assert.Equal("heartbeat", this.NextEvent());
            Assert.Equal("OK\0", this.Sent());
        }

        [Fact]
        public void MessageWithWrongPrefixIsAnErrorAndAnsweredWithError()
        {
            // A message without the prefix raises an IpcException that quotes the message, and it
            // is answered with ERROR followed by NUL.
            this.connection.Incoming.Add("hello");

            var exception = Assert.IsType<IpcException>(this.NextEvent());
            Assert.Contains("hello", exception.Message);
            Assert.Equal("ERROR\0", this.Sent());
        }

        private object NextEvent()
        {
            object next;
            Assert.True(this.events.TryTake(out next, Wait), "no event");
            return next;
        }

        private string Sent()
        {
            string next;
            Assert.True(this.connection.Outgoing.TryTake(out next, Wait), "nothing sent");
            return next;
        }

        private sealed class FakeIpcConnection : IIpcConnection
        {
            public BlockingCollection<string> Incoming { get; } = new BlockingCollection<string>();

            public BlockingCollection<string> Outgoing { get; } = new BlockingCollection<string>();

            public int ListenerPort => 1913;

            public void Send(string message)
            {
                this.Outgoing.Add(message);
            }

            /// <summary>
            /// Blocks until a message is queued; completing Incoming makes Take throw, and that
            /// exception is turned into ObjectDisposedException.
            /// </summary>
            public string Receive()
            {
                try
                {
                    return this.Incoming.Take();
                }
                catch (InvalidOperationException)
                {
                    throw new ObjectDisposedException("connection");
                }
            }

            public void Dispose()
            {
                this.Incoming.CompleteAdding();
            }
        }
    }
}
