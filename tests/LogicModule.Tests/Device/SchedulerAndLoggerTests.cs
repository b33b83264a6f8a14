/*
 * Tests the scheduler through its domain proxy, and the adapter that ties the GDS logger level to
 * the log4net root level and the engine level. The scheduler test collects the actions that run in
 * a blocking collection so it can check their order and timing. The logger test changes the global
 * log4net root level and restores it in finally.
 */
namespace LogicModule.Tests.Device
{
    using System;
    using System.Collections.Concurrent;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Core.Proxies;
    using LogicModule.Engine.Device;
    using LogicModule.GdsClient;
    using LogicModule.ObjectModel;
    using log4net;
    using log4net.Repository.Hierarchy;
    using Xunit;
    using Logger = LogicModule.GdsClient.Logger;

    [Collection("Device")]
    public class SchedulerAndLoggerTests
    {
        [Fact]
        public void ScheduledActionsRunInTimeOrderUnlessRemovedAndTheLimitRefusesMore()
        {
            // The 3 caps the number of pending actions, so the fourth request below is refused.
            using (var scheduler = new SchedulerService(new LoggerAdapter(new Logger()), 3))
            {
                ISchedulerService proxy = new SchedulerDomainProxy(scheduler);
                var ran = new BlockingCollection<string>();

                // Actions are due at 800, 600 and 300 ms; without the removal they would run in
                // the order in, removed, at.
                proxy.InvokeAt(proxy.Now.AddMilliseconds(800), () => ran.Add("at"));
                var removed = proxy.InvokeIn(TimeSpan.FromMilliseconds(600), () => ran.Add("removed"));
                proxy.InvokeIn(TimeSpan.FromMilliseconds(300), () => ran.Add("in"));
                // Even a zero delay is refused while three actions are pending.
                Assert.Throws<InvalidOperationException>(() => proxy.InvokeIn(TimeSpan.Zero, () => ran.Add("over the limit")));
                Assert.True(proxy.Remove(removed));
                // The second Remove returns false because that action is no longer scheduled.
                Assert.False(proxy.Remove(removed));

                string first, second;
                Assert.True(ran.TryTake(out first, FakeGds.Wait));
                Assert.True(ran.TryTake(out second, FakeGds.Wait));
                Assert.Equal("in,at", first + "," + second);
                // Nothing else runs within 300 ms, so the removed action never fires.
                Assert.False(ran.TryTake(out first, 300));
            }
        }

        [Theory]
        [InlineData(GdsLogLevel.Verbose, LogLevel.Debug, "DEBUG")]
        [InlineData(GdsLogLevel.Warn, LogLevel.Warning, "WARN")]
        [InlineData(GdsLogLevel.Crash, LogLevel.Error, "ERROR")]
        public void TheGdsLoggerLevelFromTheArgumentsSetsTheLog4NetAndEngineLevels(GdsLogLevel gdsLevel, LogLevel engineLevel, string log4NetLevel)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // The root level is shared by the whole repository, so it is saved here and restored
            // for the tests that follow.
            var before = hierarchy.Root.Level;
            try
            {
                var gdsLogger = new Logger { LogLevel = gdsLevel };
                using (var adapter = new LoggerAdapter(gdsLogger))
                {
                    // Creating the adapter applies the GDS level to the log4net root, for example
                    // Crash becomes ERROR.
                    Assert.Equal(hierarchy.LevelMap[log4NetLevel], hierarchy.Root.Level);
                    Assert.Equal(engineLevel, adapter.LogLevel);
                    // Setting the engine level writes back to both sides: Info on the GDS logger
                    // and INFO on the root.
                    adapter.LogLevel = LogLevel.Information;
                    Assert.Equal(GdsLogLevel.Info, gdsLogger.LogLevel);
                    Assert.Equal(hierarchy.LevelMap["INFO"], hierarchy.Root.Level);
                }
            }
            finally
            {
                hierarchy.Root.Level = before;
            }
        }
    }
}
