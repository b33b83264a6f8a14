/*
 * Checks GdsService against FakeGds. The constructor connects a real protocol to the fake and
 * waits for registration before creating the service, and each test disposes that service with a
 * using block. The tests cover urn id caching and value callbacks, batching of app value changes
 * until Flush or Dispose, and app value reads and flushes during an app data reset.
 */
namespace LogicModule.Tests.Device
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using LogicModule.Engine.Device;
    using LogicModule.GdsClient;
    using Xunit;

    /// <summary>
    /// Puts these tests in the "Device" collection, so they do not run in parallel with other
    /// classes in that collection.
    /// </summary>
    [Collection("Device")]
    public class GdsServiceTests
    {
        private readonly FakeGds gds = new FakeGds();
        private readonly GdsService service;

        public GdsServiceTests()
        {
            var logger = new Logger();
            var protocol = new GdsClientProtocol(logger, this.gds, "LogicEngine", 10);
            var registered = new ManualResetEventSlim();
            protocol.Registered += (sender, args) => registered.Set();
            this.gds.Connect(new Uri("ws://127.0.0.1:1/"));
            // The fake answers register inside Send, so registration normally completes during
            // Connect; the wait only bounds a failure.
            Assert.True(registered.Wait(FakeGds.Wait));
            this.service = new GdsService(protocol, new LoggerAdapter(logger), TimeSpan.FromHours(1), 5000);
        }

        [Fact]
        public async Task DatapointsAreReachedThroughCachedUrnIdsAndNotificationsThroughTheirAddress()
        {
            using (this.service)
            {
                // Insertion gives urn:a the id 0 and urn:b the id 1, matching the id checked
                // below.
                this.gds.Values["urn:a"] = 1.5;
                this.gds.Values["urn:b"] = true;

                Assert.Equal(true, await this.service.GetValueAsync("urn:b"));
                await this.service.SetValueAsync("urn:b", false);
                var set = this.gds.Next("set_value");
                Assert.Equal(1, (int)set["id"]);
                Assert.False((bool)set["value"]);
                // get_id frames are never taken, so Count is cumulative: set_value reused the
                // cached id, and only one lookup was sent.
                Assert.Equal(1, this.gds.Count("get_id"));
                this.service.ClearCache();
                Assert.Equal(true, await this.service.GetValueAsync("urn:b"));
                // ClearCache drops the cached id, so the next read sends get_id again.
                Assert.Equal(2, this.gds.Count("get_id"));

                var seen = new List<string>();
                Action<string, object> callback = (urn, value) => seen.Add(urn + "=" + value);
                this.service.RegisterCallback("urn:a", callback);
                // The urn:b event is ignored because only urn:a has a callback; after
                // unregistering, the value 3 is not seen.
                this.gds.Feed("event.value#{\"id\":1,\"urn\":\"urn:b\",\"value\":2}");
                this.gds.Feed("event.value#{\"id\":0,\"urn\":\"urn:a\",\"value\":2}");
                this.service.UnregisterCallback("urn:a", callback);
                this.gds.Feed("event.value#{\"id\":0,\"urn\":\"urn:a\",\"value\":3}");
                Assert.Equal(new[] { "urn:a=2" }, seen);
            }
        }

        [Fact]
        public async Task AppValuesAreBatchedUntilFlushedOrDisposed()
        {
            using (this.service)
            {
                await this.service.SetAppValueAsync("a", "1");
                await this.service.SetAppValueAsync("a", "2");
                await this.service.DeleteAppValueAsync("b");
                Assert.Equal("2", await this.service.GetAppValueAsync("a"));
                // Two sets on one key collapse into one pending value, reads return it, and
                // nothing is sent before Flush.
                Assert.False(this.gds.Sends("set_app_value"));

                this.service.Flush();
                var set = this.gds.Next("set_app_value");
                Assert.Equal("a", (string)set["key"]);
                Assert.Equal("2", (string)set["value"]);
                Assert.Equal("b", (string)this.gds.Next("delete_app_value")["key"]);
                // A second Flush with nothing pending sends nothing.
                this.service.Flush();
                Assert.False(this.gds.Sends("set_app_value"));

                // The refused set is still sent on Flush, and it is sent again when the service is
                // disposed once Refused is cleared.
                this.gds.Refused = "set_app_value";
                await this.service.SetAppValueAsync("c", "3");
                this.service.Flush();
                Assert.Equal("c", (string)this.gds.Next("set_app_value")["key"]);
                this.gds.Refused = null;
            }

            Assert.Equal("c", (string)this.gds.Next("set_app_value")["key"]);
        }

        [Fact]
        public async Task DuringAnAppDataResetOnlyNewChangesAreReadAndNothingIsFlushed()
        {
            using (this.service)
            {
                this.gds.AppValues["stored"] = "1";
                await this.service.SetAppValueAsync("pending", "2");

                // During the reset, reads see only changes made after it began, get_app_value is
                // never sent, and Flush sends nothing.
                this.gds.Feed("event.state#{\"state\":\"AppDataResetBegin\"}");
                await this.service.SetAppValueAsync("new", "3");
                Assert.Null(await this.service.GetAppValueAsync("pending"));
                Assert.Null(await this.service.GetAppValueAsync("stored"));
                Assert.Equal("3", await this.service.GetAppValueAsync("new"));
                this.service.Flush();
                Assert.False(this.gds.Sends("set_app_value"));
                Assert.Equal(0, this.gds.Count("get_app_value"));

                this.gds.Feed("event.state#{\"state\":\"AppDataResetEnd\"}");
                // After the reset ends, the stored value is readable again, and the next flushed
                // set is the change made during the reset.
                Assert.Equal("1", await this.service.GetAppValueAsync("stored"));
                this.service.Flush();
                Assert.Equal("new", (string)this.gds.Next("set_app_value")["key"]);
            }
        }
    }
}
