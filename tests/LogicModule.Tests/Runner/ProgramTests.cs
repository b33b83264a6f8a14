/*
 * Tests the runner's start-up pieces. These are positional command line parsing into GDS host,
 * port, log level, secure flag and credentials, and app setting parsing with required paths,
 * defaults, lower bounds and upper bounds. They also include the node context factory that hands a
 * node the engine services. RecordingLogger keeps the formatted error texts, so tests can compare
 * them with thrown messages.
 */
namespace LogicModule.Tests.Runner
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Threading;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.Engine.Core.Proxies;
    using LogicModule.Engine.Device;
    using LogicModule.Engine.Runner;
    using LogicModule.GdsClient;
    using LogicModule.ObjectModel;
    using Xunit;
    using ILogger = LogicModule.Engine.Core.Interfaces.ILogger;

    public class ProgramTests
    {
        [Fact]
        public void ParseArgumentsReadsHostPortLogLevelSecureUserAndPassword()
        {
            // Arguments are positional: host, port, log level, secure flag, user, password. The
            // port is read as an int and the secure flag as a bool.
            var arguments = Program.ParseArguments(new[] { "localhost", "9000", "Verbose", "true", "user", "secret" });

            Assert.Equal(
                new object[] { "localhost", 9000, "Verbose", true, "user", "secret" },
                new object[] { arguments.GdsHost, arguments.GdsPort, arguments.LogLevel, arguments.Secure, arguments.User, arguments.Password });
        }

        [Fact]
        public void ParseArgumentsDefaultsToTheLocalGdsAndALogLevelTheGdsLoggerTakes()
        {
            // With no arguments, the host defaults to the loopback address and the port to 8182.
            // The default log level must parse by name, ignoring case, as GdsLogLevel.Info.
            var arguments = Program.ParseArguments(new string[0]);

            Assert.Equal("127.0.0.1", arguments.GdsHost);
            Assert.Equal(8182, arguments.GdsPort);
            Assert.Equal(GdsLogLevel.Info, (GdsLogLevel)Enum.Parse(typeof(GdsLogLevel), arguments.LogLevel, true));
        }

        [Fact]
        public void ParseArgumentsPrintsTheUsageAndFailsForAPortThatIsNoNumber()
        {
            var output = new StringWriter();
            // Console output is redirected so the usage text can be checked, and it is restored in
            // finally so a failed assertion does not leave later tests writing into the captured
            // writer.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // A non-numeric port prints the usage text and then lets the FormatException
                // escape.
                Assert.Throws<FormatException>(() => Program.ParseArguments(new[] { "127.0.0.1", "port" }));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains(Engine.Runner.LogMessages.CommandLineArgs, output.ToString());
        }

        [Theory]
        [InlineData("NodeDirectory")]
        [InlineData("RootCertificatePath")]
        [InlineData("SignatureDirectory")]
        public void ParseLogsAndFailsWithoutARequiredPath(string key)
        {
            var settings = RequiredSettings();
            // A whitespace value counts as missing, just like an absent key.
            settings[key] = " ";
            var logger = new RecordingLogger();

            var exception = Assert.Throws<KeyNotFoundException>(() => new AppConfigParser(logger).Parse(settings));

            Assert.False(string.IsNullOrEmpty(exception.Message));
            // The only logged error must equal the exception message.
            Assert.Equal(new[] { exception.Message }, logger.Errors);
        }

        /// <summary>
        /// Each row gives a setting key, a raw value, an AppConfigData property and the expected
        /// result. GdsTimeout 5000 is raised to 10000, while 15000 is kept. PersistenceFlushTimeout
        /// 1000 is raised to 30000. FirstStartupSleepTime -1 becomes 0 and 40000 is cut to 30000.
        /// Null, empty or unparsable text falls back to a default, such as "soon" giving 10000 and
        /// "many" giving 10. "yes" does not read as true.
        /// </summary>
        [Theory]
        [InlineData("GdsTimeout", "5000", "Timeout", 10000)]
        [InlineData("GdsTimeout", "15000", "Timeout", 15000)]
        [InlineData("IpcTimeout", "", "IpcTimeout", 20000)]
        [InlineData("PersistenceFlushTimeout", "1000", "PersistenceFlushTimeout", 30000)]
        [InlineData("PersistenceFlushTimeout", null, "PersistenceFlushTimeout", 900000)]
        [InlineData("FirstStartupSleepTime", "-1", "FirstStartupSleepTime", 0)]
        [InlineData("FirstStartupSleepTime", "40000", "FirstStartupSleepTime", 30000)]
        [InlineData("FirstStartupSleepTime", "soon", "FirstStartupSleepTime", 10000)]
        [InlineData("GdsClientQueueCount", "many", "GdsQueueCount", 10)]
        [InlineData("GraphQueueCount", "20", "EventQueueCount", 20)]
        [InlineData("SchedulerActionLimit", null, "SchedulerActionLimit", 100)]
        [InlineData("IpcEnabled", "true", "IpcEnabled", true)]
        [InlineData("NodeEventsEnabled", "yes", "NodeEventsEnabled", false)]
        public void ParseAppliesDefaultsMinimumsAndClamps(string key, string value, string property, object expected)
        {
            var settings = RequiredSettings();
            settings[key] = value;
            var logger = new RecordingLogger();

            var data = new AppConfigParser(logger).Parse(settings);

            Assert.Equal(expected, typeof(AppConfigParser.AppConfigData).GetProperty(property).GetValue(data));
            // Every row also checks that the required path passes through unchanged and that no
            // error was logged.
            Assert.Equal("/opt/userdata/logicengine/nodes", data.NodeDirectory);
            Assert.Empty(logger.Errors);
        }

        [Fact]
        public void CreateNodeContextFactoryGivesANodeTheEngineServices()
        {
            var logger = new RecordingLogger();
            var gdsLogger = new Logger();
            var protocol = new GdsClientProtocol(gdsLogger, new GdsConnection(gdsLogger), "LogicEngine", 10);
            var scheduler = new SchedulerService(logger, 100);
            var gds = new GdsService(protocol, logger, TimeSpan.FromMinutes(15), 10000);
            // The factory receives the scheduler, the GDS service and settings with a 10000 ms
            // timeout.
            using (var factory = Program.CreateNodeContextFactory(scheduler, gds, new AppConfigParser.AppConfigData { Timeout = 10000 }))
            {
                // The delegate returns "1" for whatever node it is given.
                var context = factory.CreateNodeContext(node => "1");

                Assert.IsType<TypeService>(context.GetService<ITypeService>());
                Assert.IsType<DataPointDomainProxy>(context.GetService<IDataPointService>());
                Assert.IsType<NullEditorService>(context.GetService<IEditorService>());
                Assert.IsType<PersistenceService>(context.GetService<IPersistenceService>());
                using (var ran = new ManualResetEventSlim())
                {
                    // Scheduling with zero delay must run the callback within five seconds. On
                    // timeout, the recorded errors become the failure message.
                    context.GetService<ISchedulerService>().InvokeIn(TimeSpan.Zero, ran.Set);
                    Assert.True(ran.Wait(5000), string.Join("\n", logger.Errors));
                }
            }
        }

        private static NameValueCollection RequiredSettings()
        {
            return new NameValueCollection
            {
                { "NodeDirectory", "/opt/userdata/logicengine/nodes" },
                { "RootCertificatePath", "/opt/userdata/logicengine/certificates/root.cer" },
                { "SignatureDirectory", "/opt/userdata/logicengine/signatures" }
            };
        }

        /// <summary>
        /// Stores only error messages. The other levels still format their text, so a null message
        /// or a bad format string fails the test.
        /// </summary>
        private sealed class RecordingLogger : ILogger
        {
            public List<string> Errors { get; } = new List<string>();

            public LogLevel LogLevel { get; set; }

            public void LogInfo(Location location, string message, params object[] parameters) => Format(message, parameters);

            public void LogError(Location location, string message, params object[] parameters) => this.Errors.Add(Format(message, parameters));

            public void LogDebug(Location location, string message, params object[] parameters) => Format(message, parameters);

            public void LogWarning(Location location, string message, params object[] parameters) => Format(message, parameters);

            private static string Format(string message, object[] parameters)
            {
                Assert.NotNull(message);
                // Messages without parameters are returned as they are, so any braces in them are
                // not parsed as format items.
                return parameters.Length > 0 ? string.Format(message, parameters) : message;
            }
        }
    }
}
