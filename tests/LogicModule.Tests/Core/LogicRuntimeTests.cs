/*
 * xUnit tests that run real node packages in the LogicRuntime through the harness. Most tests
 * write Gds values before Start, because a Feed reads its datapoint when it starts up and an
 * unknown address fails. They then push values, wait with Engine.Until, and assert ports, node
 * states, log entries, GDS events or app values. Where a test expects something not to happen, it
 * sleeps for a fixed time, since there is no condition to wait for.
 */
namespace LogicModule.Tests.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Threading;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Core.Debug;
    using LogicModule.ObjectModel;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class LogicRuntimeTests
    {
        /// <summary>
        /// Node "u" has no connected input, so it never runs: its lastExec stays "-" and its input
        /// stays null. With nodeEvents the Gds receives events that carry the inputs and outputs of
        /// d.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnOutputChangeReachesTheConnectedInputsAndNodesRunOnlyWithEveryInputDefined(bool nodeEvents)
        {
            using (var engine = new Engine(nodeEvents: nodeEvents))
            {
                engine.Gds.Values["door"] = "0";
                engine.Start(new Graph()
                    .Feed("f", "door", "INTEGER").Node("d", "g1", Graph.Door).Node("u", "g1", Graph.Door)
                    .Connect("f", "Value", "d", "DisplayMain"));

                // Waits until the initial 0 has reached d, so that pushing 3 is a separate change.
                Engine.Until(() => true.Equals(engine.Port("d", "StateIdle")));
                engine.Gds.Push("door", "3");
                Engine.Until(() => true.Equals(engine.Port("d", "StateIncomingDoorcall")));

                Assert.Equal(false, engine.Port("d", "StateIdle"));
                Assert.Null(engine.Port("u", "DisplayMain"));
                Assert.Equal("-", engine.State("u")["lastExec"]);
                Assert.NotEqual("-", engine.State("d")["lastExec"]);
                // Flattens the values of each input-state dictionary, so the single port appears
                // as its name followed by its value 3.
                Assert.Equal(new object[] { "DisplayMain", 3 }, ((object[])engine.State("d")["inputs"]).Cast<IDictionary<string, object>>().SelectMany(port => port.Values));
                Assert.Equal("", engine.State("d")["errorMessage"]);
                Assert.Equal(2, engine.Runtime.NodeRuntimes.Count(node => node.NodeFullName == Graph.Door));
                Assert.Equal("door", engine.Gds.AppValues["f.Address"]);
                var doorInputs = engine.Gds.Events.Where(e => (string)e["id"] == "d" && e.ContainsKey("inputs")).Select(e => ((IDictionary<string, object>)e["inputs"])["DisplayMain"]);
                // With node events, d's inputs are sent twice: the initial 0 and then the pushed
                // 3.
                Assert.Equal(nodeEvents ? new object[] { 0, 3 } : new object[0], doorInputs);
                Assert.Equal(nodeEvents, engine.Gds.Events.Any(e => (string)e["name"] == "DoorcomStateNode" && e.ContainsKey("outputs")));
            }
        }

        /// <summary>
        /// Each row gives the Led number expected in the JSON output and then the LedSelection
        /// configuration pairs. A null expectation holds when the output has no Led property or its
        /// value is null.
        /// </summary>
        [Theory]
        [InlineData(4, "LedSelection", "LedSelectionFixed", "LedColor", "LedColorBlue")]
        [InlineData(null, "LedSelection", "LedSelectionFixed")]
        [InlineData(7, "LedSelection", "LedSelectionSingle", "LedValue", 9)]
        [InlineData(5, "LedSelection", "LedSelectionMulti", "LedRed", true, "LedBlue", true)]
        public void NotificationNodeReportsItsLedMode(int? led, params object[] config)
        {
            using (var engine = new Engine())
            {
                engine.Gds.Values["trigger"] = "0";
                engine.Start(new Graph()
                    .Feed("t", "trigger", "BOOL").Node("n", "g1", Graph.Notification, config)
                    .Connect("t", "Value", "n", "Trigger"));
                // Waits for the initial false on Trigger, so that pushing 1 is a change.
                Engine.Until(() => false.Equals(engine.Port("n", "Trigger")));

                engine.Gds.Push("trigger", "1");
                Engine.Until(() => engine.Port("n", "Output") != null);

                var output = (string)engine.Port("n", "Output");
                Assert.Equal(led, (int?)JObject.Parse(output)["Led"]);
                // The timestamp equals Clock's starting Now, because no external timestamp is
                // configured in this test.
                Assert.Contains("\"Timestamp\":\"2024-01-02T03:04:05.0000000\"", output);
            }
        }

        [Fact]
        public void NotificationNodeMergesStringsTakesTheExternalTimestampAndResets()
        {
            using (var engine = new Engine())
            {
                foreach (var value in new[] { "trigger=0", "title=A", "reset=0", "stamp=2024-05-06 07:08:09" })
                {
                    // Splits each "name=value" at '='. The stamp value contains no '=', so index 1
                    // is the whole date.
                    engine.Gds.Values[value.Split('=')[0]] = value.Split('=')[1];
                }

                engine.Start(new Graph()
                    .Feed("t", "trigger", "BOOL").Feed("ti", "title", "STRING").Feed("r", "reset", "BINARY").Feed("ts", "stamp", "DATETIME")
                    .Node("n", "g1", Graph.Notification, "UseStringMerging", "Yes", "TimeSpanToMergeStrings", "00:00:10", "UseResetInput", "Yes", "TimestampType", "TimestampTypeExternal")
                    .Connect("t", "Value", "n", "Trigger").Connect("ti", "Value", "n", "Title").Connect("r", "Value", "n", "Reset").Connect("ts", "Value", "n", "ExternalTimestamp"));
                Engine.Until(() => false.Equals(engine.Port("n", "Trigger")) && "A".Equals(engine.Port("n", "Title")));

                // Reads the output before firing and waits until it differs, so each call returns
                // the output produced by this trigger.
                Func<string> fire = () =>
                {
                    var before = engine.Port("n", "Output");
                    engine.Gds.Push("trigger", "1");
                    Engine.Until(() => !Equals(before, engine.Port("n", "Output")));
                    return (string)engine.Port("n", "Output");
                };

                engine.Gds.Push("title", "B");
                // A, then B within the 10 s merge window, merge into "AB". The timestamp is taken
                // from the stamp datapoint.
                Assert.Contains("\"Title\":\"AB\",\"Body\":\"\",\"Timestamp\":\"2024-05-06T07:08:09", fire());

                engine.Clock.Now += TimeSpan.FromSeconds(20);
                engine.Gds.Push("title", "C");
                // After Clock.Now moves forward 20 s, past the 10 s window, C replaces the title
                // instead of being merged.
                Assert.Contains("\"Title\":\"C\"", fire());

                engine.Gds.Push("reset", "1");
                // After the reset, Title and Body are empty and the timestamp is Clock.Now:
                // 03:04:05 plus 20 s gives 03:04:25.
                Assert.Contains("\"Title\":\"\",\"Body\":\"\",\"Timestamp\":\"2024-01-02T03:04:25", fire());

                // The GDS's date format does not follow the culture's calendar.
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                try
                {
                    // Push calls the Feed's callback synchronously on this thread, so the date is
                    // parsed while the Thai culture is in effect. The finally block restores the
                    // culture.
                    engine.Gds.Push("stamp", "2024-05-06 07:08:10");
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                // The Gregorian date shows the parse did not use the culture's calendar.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10), engine.Port("ts", "Value"));
            }
        }

        [Fact]
        public void TorredexReportsMovementAndPositionFromTheLowByteOfItsState()
        {
            using (var engine = new Engine())
            {
                engine.Gds.Values["state"] = "0";
                engine.Gds.Values["position"] = "42";
                engine.Start(new Graph()
                    .Feed("s", "state", "INTEGER").Feed("p", "position", "INTEGER").Node("x", "tdx", Graph.Torredex)
                    .Connect("s", "Value", "x", "State4Byte").Connect("p", "Value", "x", "Position"));
                Engine.Until(() => 42.Equals(engine.Port("x", "Position")));

                // Each step gives the state's low byte, whether Moving is expected (1) or not (0),
                // and the expected PositionRM.
                foreach (var step in new[] { new[] { 21, 0, 100 }, new[] { 19, 1, 100 }, new[] { 17, 1, 100 }, new[] { 20, 0, 42 }, new[] { 16, 0, 0 } })
                {
                    // The high bytes are set to 0x12 and must not matter. For example, 21 is
                    // pushed as 21 + 4608 = 4629.
                    engine.Gds.Push("state", (step[0] + 0x1200).ToString());
                    // Also waits for State4Byte to equal the pushed value, so the previous step's
                    // outputs cannot satisfy the condition.
                    Engine.Until(() => (step[1] == 1).Equals(engine.Port("x", "Moving")) && step[2].Equals(engine.Port("x", "PositionRM")) && (step[0] + 0x1200).Equals(engine.Port("x", "State4Byte")));
                }
            }
        }

        [Fact]
        public void AnExceptionInANodeDisablesItsGraphAndIsLoggedWithItsLocation()
        {
            using (var engine = new Engine())
            {
                engine.Gds.Values["door"] = "0";
                engine.Start(new Graph()
                    .Feed("g", "door", "INTEGER").Node("d", "g1", Graph.Door).Feed("f", "missing", "INTEGER")
                    .Connect("g", "Value", "d", "DisplayMain"));
                // Feed "f" follows the unknown address "missing", so its graph fails at startup.
                // This push must therefore not reach d.
                engine.Gds.Push("door", "3");
                // A fixed wait, because the expected result is that d never runs.
                Thread.Sleep(300);

                var error = engine.Logger.At(LogLevel.Error).Single();
                // The location carries the page name and the node id, not the node's key.
                Assert.Equal(new[] { "page", "f" }, new[] { error.Item2.Page, error.Item2.Node });
                Assert.Contains("unknown datapoint missing", error.Item3);
                Assert.Equal(error.Item3, engine.State("f")["errorMessage"]);
                Assert.Equal("-", engine.State("d")["lastExec"]);
            }
        }

        [Fact]
        public void ASetOutputThatIsStillUndefinedBlocksTheQueueUntilItIsSet()
        {
            using (var engine = new Engine())
            {
                foreach (var address in new[] { "request", "position", "other" })
                {
                    engine.Gds.Values[address] = "0";
                }

                engine.Start(new Graph()
                    .Feed("r", "request", "BOOL").Feed("p", "position", "INTEGER").Node("d", "g1", Graph.Door)
                    .Feed("o", "other", "INTEGER").Node("e", "g1", Graph.Door)
                    .Connect("r", "Value", "p", "Request").Connect("p", "Value", "d", "DisplayMain").Connect("o", "Value", "e", "DisplayMain"));
                // Waits for both initial values, so that the later pushes are changes.
                Engine.Until(() => true.Equals(engine.Port("e", "StateIdle")) && false.Equals(engine.Port("p", "Request")));

                engine.Gds.Push("request", "1");
                // While p's Request is true, its output is undefined, and d's connected input
                // reads null.
                Engine.Until(() => engine.Port("d", "DisplayMain") == null);
                engine.Gds.Push("other", "3");
                Thread.Sleep(300);
                // The blocked queue also holds back e, even though e's own datapoint changed.
                Assert.Null(engine.Port("e", "StateIncomingDoorcall"));

                engine.Gds.Push("position", "4");
                // Setting p's datapoint releases the queue: d gets 4 and e then processes the 3
                // that was queued.
                Engine.Until(() => true.Equals(engine.Port("d", "StateActiveDoorcall")) && true.Equals(engine.Port("e", "StateIncomingDoorcall")));
            }
        }

        /// <summary>
        /// An unknown configuration key fails with InvalidConfigurationException, and an unknown
        /// package fails with NodePackageException from the Extractor. Both arrive wrapped in a
        /// GraphRuntimeException.
        /// </summary>
        [Theory]
        [InlineData("g1", "Bogus", typeof(InvalidConfigurationException))]
        [InlineData("nowhere", null, typeof(NodePackageException))]
        public void NodeCreationFailsOnAConfigurationKeyWithoutAPortOrAMissingPackage(string fileId, string key, Type cause)
        {
            // Builds the runtime without an Engine, because the failure happens while graphs are
            // added, before anything starts.
            using (var runtime = new LogicRuntime(Engine.Factory(new Gds(), new Clock()), new Logger(), new Extractor()))
            {
                var graph = new Graph().Node("d", fileId, Graph.Door, key == null ? new object[0] : new object[] { key, 1 });

                var exception = Assert.Throws<GraphRuntimeException>(() => runtime.AddLogicGraphs(new[] { graph.Page }));
                Assert.IsType(cause, exception.InnerException);
                // The location names the node by its key in the page ("0"), not by its id "d".
                Assert.Equal("0", exception.Location.Node);
                Assert.Contains(key ?? "nowhere", exception.Message);
            }
        }

        [Fact]
        public void TheDebuggerPausesBeforeANodeAndStepsOn()
        {
            var stepper = new Stepper { PauseAt = "d" };
            var gds = new Gds();
            // The seeded 3 makes the first execution of d produce an incoming door call, with no
            // push needed.
            gds.Values["door"] = "3";
            using (var runtime = new LogicRuntime(Engine.Factory(gds, new Clock()), new Logger(), new Extractor(), stepper))
            {
                runtime.AddLogicGraphs(new[] { new Graph().Feed("f", "door", "INTEGER").Node("d", "g1", Graph.Door).Connect("f", "Value", "d", "DisplayMain").Page });
                runtime.StartupGraphRuntimeGroups();
                Engine.Until(() => stepper.Pauses > 0);
                // Gives d time to run if the pause did not hold; its output must still be
                // undefined afterwards.
                Thread.Sleep(200);
                Assert.Null(runtime.GetNodeRuntime("d").Outputs.First(o => o.Name == "StateIncomingDoorcall").Value);

                stepper.Step();
                Engine.Until(() => true.Equals(runtime.GetNodeRuntime("d").Outputs.First(o => o.Name == "StateIncomingDoorcall").Value));
                Assert.Contains(LogicGraphState.FilledQueue, stepper.States);
                // The recorded states show the queue filling while paused and ending empty once d
                // has run.
                Engine.Until(() => stepper.States.Last() == LogicGraphState.EmptyQueue);
            }
        }

        /// <summary>
        /// Pushes 5, 9 and 3 while d is paused. With a length of 1, pushing 9 drops 5 and pushing 3
        /// drops 9, giving two warnings. With a length of 0, nothing is dropped.
        /// </summary>
        [Theory]
        [InlineData(1, 2)]
        [InlineData(0, 0)]
        public void AFullQueueDropsItsOldestEventWithAWarning(int maxQueueLength, int dropped)
        {
            var stepper = new Stepper { PauseAt = "d" };
            using (var engine = new Engine(maxQueueLength, debugger: stepper))
            {
                engine.Gds.Values["door"] = "0";
                engine.Start(new Graph().Feed("f", "door", "INTEGER").Node("d", "g1", Graph.Door).Connect("f", "Value", "d", "DisplayMain"));
                Engine.Until(() => stepper.Pauses > 0);
                foreach (var value in new[] { "5", "9", "3" })
                {
                    engine.Gds.Push("door", value);
                }

                stepper.Step();
                Engine.Until(() => true.Equals(engine.Port("d", "StateIncomingDoorcall")));
                var warnings = engine.Logger.At(LogLevel.Warning);
                Assert.Equal(dropped, warnings.Length);
                // Each warning names the output whose event was dropped: node f, port Value.
                Assert.All(warnings, warning => Assert.Equal("f/Value", warning.Item2.Node + "/" + warning.Item2.Port));
                Assert.Equal(dropped > 0, warnings.Any(warning => warning.Item3.Contains("value 5")));
            }
        }

        /// <summary>
        /// A page with AppDomainId 1 runs behind a transparent proxy, while the page in the default
        /// domain 0 does not. RemoveAllLogicGraphs returns true only when a package used in domain
        /// 0 is missing from the keep list for domain 0.
        /// </summary>
        [Fact]
        public void AGraphOfAppDomainOneRunsInADomainOfItsOwnAndOnlyDroppingAMainDomainPackageNeedsARestart()
        {
            using (var engine = new Engine())
            {
                engine.Gds.Values["door"] = "0";
                engine.Gds.Values["state"] = "0";
                // Builds new Graph objects on every call, so the second Start adds pages of its
                // own.
                Func<Graph[]> graphs = () =>
                {
                    var door = new Graph().Feed("f", "door", "INTEGER").Node("d", "g1", Graph.Door).Connect("f", "Value", "d", "DisplayMain");
                    door.Page.AppDomainId = 1;
                    return new[] { door, new Graph().Feed("s", "state", "INTEGER").Node("x", "tdx", Graph.Torredex).Connect("s", "Value", "x", "State4Byte") };
                };
                engine.Start(graphs());

                engine.Gds.Push("door", "3");
                Engine.Until(() => true.Equals(engine.Port("d", "StateIncomingDoorcall")));
                Assert.True(RemotingServices.IsTransparentProxy(engine.Runtime.GetNodeRuntime("d")));
                Assert.False(RemotingServices.IsTransparentProxy(engine.Runtime.GetNodeRuntime("x")));
                // Feed f's Startup writes f.Address. The test waits for it because it comes from
                // the other domain.
                Engine.Until(() => engine.Gds.AppValues.ContainsKey("f.Address"));
                Assert.NotEqual("-", engine.State("d")["lastExec"]);

                var keep = new Dictionary<int, IEnumerable<string>> { { 0, new[] { "test", "tdx" } } };
                // Keeping both test and tdx for domain 0 needs no restart, even though g1, used
                // only in domain 1, is not listed.
                Assert.False(engine.Runtime.RemoveAllLogicGraphs(keep));
                Assert.Empty(engine.Runtime.NodeRuntimes);
                engine.Start(graphs());
                // Dropping tdx, which domain 0 uses, needs a restart.
                Assert.True(engine.Runtime.RemoveAllLogicGraphs(new Dictionary<int, IEnumerable<string>> { { 0, new[] { "test" } } }));
            }
        }

        [Fact]
        public void ANodeContextGivesTheRegisteredServicesAndRefusesOthers()
        {
            var gds = new Gds();
            gds.Values["a"] = "5";
            // Declared before the lambda so that the id resolver captures the variable and sees
            // the Feed assigned on the next line. Any other node resolves to null.
            ILogicNode node = null;
            var context = Engine.Factory(gds, new Clock()).CreateNodeContext(n => n == node ? "n1" : null);
            node = new Feed(context);
            var types = context.GetService<ITypeService>();
            Assert.IsType<TypeService>(types);
            // The context returns the same service instance on each request.
            Assert.Same(types, context.GetService<ITypeService>());
            // A factory with no registered services throws ArgumentException when a service is
            // requested.
            Assert.Throws<ArgumentException>(() => new NodeContextFactory().CreateNodeContext(n => null).GetService<ITypeService>());

            var dataPoints = context.GetService<IDataPointService>();
            var followed = types.CreateInt("INTEGER", "x");
            dataPoints.RegisterEvent("a", followed);
            // RegisterEvent sets the current GDS value at once, before any push.
            Assert.Equal(5, followed.Value);
            gds.Push("a", "7");
            Assert.Equal(7, followed.Value);
            dataPoints.UnregisterEvent(followed);
            gds.Push("a", "8");
            Assert.Equal(7, followed.Value);
            // GetValue reads the GDS directly, so it returns 8 even though followed has stopped
            // following.
            Assert.Equal(8, dataPoints.GetValue("a", followed.PortType));
            dataPoints.SetValue("b", types.CreateBool("BOOL", "y", true));
            Assert.Equal("1", gds.Values["b"]);

            var persistence = context.GetService<IPersistenceService>();
            persistence.SetValue(node, "k", "v");
            Assert.Equal("v", gds.AppValues["n1.k"]);
            Assert.Equal("v", persistence.GetValue(node, "k"));
            persistence.DeleteValue(node, "k");
            Assert.Null(persistence.GetValue(node, "k"));
            // A node the resolver does not know (id null) makes persistence throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => persistence.GetValue(new Feed(context), "k"));

            Assert.NotNull(context.GetService<IEditorService>().RegisterSharedType(node, followed));

            // Registers again so that disposing the context has a callback to remove.
            dataPoints.RegisterEvent("a", followed);
            ((IDisposable)context).Dispose();
            Assert.Equal(0, gds.Followers("a"));
        }
    }
}
