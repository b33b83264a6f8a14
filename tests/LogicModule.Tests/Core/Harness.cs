/*
 * Test doubles and builders that run the logic runtime inside a unit test. Graph builds a
 * LogicGraph page node by node, and Engine wires a LogicRuntime to the in-memory Gds, Clock,
 * Logger and Extractor, then reads port values and node states back out. Gds keeps datapoint and
 * app values in dictionaries and calls the registered callbacks synchronously from Push, so a test
 * drives a graph by pushing values. Feed is a node loaded from the test assembly that ties a
 * datapoint to its output. Stepper lets a test hold execution before a named node and release it.
 */
namespace LogicModule.Tests.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Core.Debug;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.Engine.Core.LogicPageModel;
    using LogicModule.Engine.Core.Proxies;
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;
    using Xunit;

    /// <summary>
    /// A node that follows a datapoint: its output takes the datapoint's value and each change. While its Request
    /// input is true it leaves the output undefined until the next change. It notes its address in persistence.
    /// </summary>
    public sealed class Feed : ILogicNode
    {
        private readonly INodeContext context;

        /// <summary>
        /// Value stays null until the Type parameter is assigned, because only Type's ValueSet
        /// handler creates it. Its port type comes from that string, such as "INTEGER" in the
        /// tests.
        /// </summary>
        public Feed(INodeContext context)
        {
            this.context = context;
            var types = context.GetService<ITypeService>();
            this.Address = types.CreateString("STRING", "Address");
            this.Type = types.CreateString("STRING", "Type");
            // The handler runs on every set of Type, so a later change of Type replaces the output
            // object with a new one.
            this.Type.ValueSet += (sender, args) => this.Value = types.CreateValueObject((string)args.NewValue, "Value");
            this.Request = types.CreateBool("BOOL", "Request");
        }

        [Parameter]
        public StringValueObject Address { get; private set; }

        [Parameter]
        public StringValueObject Type { get; private set; }

        [Description("Leaves the output undefined until the next change.")]
        [Input]
        public BoolValueObject Request { get; private set; }

        [Output]
        public IValueObject Value { get; private set; }

        public void Startup()
        {
            // The persistence service builds the key from the node's id, so for node "f" the tests
            // find this entry under "f.Address".
            this.context.GetService<IPersistenceService>().SetValue(this, "Address", this.Address.Value);
            // Hooks the output to the datapoint so that each Gds.Push for the address sets it. An
            // address the Gds does not know surfaces as the logged "unknown datapoint" error that
            // the exception test checks.
            this.context.GetService<IDataPointService>().RegisterEvent(this.Address.Value, this.Value);
        }

        public void Execute()
        {
            // BlockGraph runs on every execution while Request is true. The queue-blocking test
            // shows the output then reads as null and the page's queue holds until the datapoint
            // changes again.
            if (this.Request.Value)
            {
                this.Value.BlockGraph();
            }
        }

        public string Localize(string language, string key)
        {
            return key;
        }

        public ValidationResult Validate(string language)
        {
            return new ValidationResult();
        }
    }

    /// <summary>
    /// Records every log call in a queue for later assertions. Log does not consult LogLevel, so
    /// entries of every level are kept.
    /// </summary>
    internal sealed class Logger : MarshalByRefObjectDisposableBase, ILogger
    {
        public ConcurrentQueue<Tuple<LogLevel, Location, string>> Entries { get; } = new ConcurrentQueue<Tuple<LogLevel, Location, string>>();

        public LogLevel LogLevel { get; set; } = LogLevel.Debug;

        public void LogInfo(Location location, string message, params object[] parameters) => this.Log(LogLevel.Information, location, message, parameters);

        public void LogError(Location location, string message, params object[] parameters) => this.Log(LogLevel.Error, location, message, parameters);

        public void LogDebug(Location location, string message, params object[] parameters) => this.Log(LogLevel.Debug, location, message, parameters);

        public void LogWarning(Location location, string message, params object[] parameters) => this.Log(LogLevel.Warning, location, message, parameters);

        /// <summary>
        /// Returns a snapshot array of the entries whose level matches exactly, such as only the
        /// warnings.
        /// </summary>
        public Tuple<LogLevel, Location, string>[] At(LogLevel level) => this.Entries.Where(entry => entry.Item1 == level).ToArray();

        private void Log(LogLevel level, Location location, string message, object[] parameters)
        {
            // The message is formatted only when there are parameters, so a message with literal
            // braces and no arguments is stored as is instead of going through string.Format,
            // which would throw on it.
            this.Entries.Enqueue(Tuple.Create(level, location, parameters.Length > 0 ? string.Format(message, parameters) : message));
        }
    }

    /// <summary>
    /// Maps a package id to an assembly in the base directory. nodeType and version are ignored,
    /// and an unknown id throws NodePackageException, which the node-creation test expects for
    /// "nowhere".
    /// </summary>
    internal sealed class Extractor : MarshalByRefObjectDisposableBase, INodeExtractor
    {
        /// <summary>Gives the assemblies in the application folder (the test runner may run shadow copies).</summary>
        public string GetNodeAssemblyPath(string fileContainerId, string nodeType, string version)
        {
            switch (fileContainerId)
            {
                case "g1": return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogicModule.Nodes.dll");
                case "tdx": return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogicModule.Nodes.Torredex.dll");
                case "test": return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogicModule.Tests.dll");
                default: throw new NodePackageException("no package " + fileContainerId);
            }
        }
    }

    /// <summary>The GDS as the engine sees it: datapoints (unknown ones fail), app values and the node events sent.</summary>
    internal sealed class Gds : MarshalByRefObjectDisposableBase, IGdsAdapter, IGdsAdapterPersistence
    {
        /// <summary>
        /// Holds one callback list per address. The dictionary only protects its own structure, so
        /// each list is locked separately while it is read or changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<Action<string, object>>> callbacks = new ConcurrentDictionary<string, List<Action<string, object>>>();

        public ConcurrentDictionary<string, string> Values { get; } = new ConcurrentDictionary<string, string>();

        public ConcurrentDictionary<string, string> AppValues { get; } = new ConcurrentDictionary<string, string>();

        public ConcurrentQueue<IDictionary<string, object>> Events { get; } = new ConcurrentQueue<IDictionary<string, object>>();

        /// <summary>
        /// Counts the callbacks for an address, giving 0 for one that was never registered. The
        /// context test uses it to check that disposing a context unregisters its callbacks.
        /// </summary>
        public int Followers(string address) => this.callbacks.TryGetValue(address, out var list) ? list.Count : 0;

        public void Push(string address, string value)
        {
            // The value is stored before any callback runs, so a callback that reads it back gets
            // the new value.
            this.Values[address] = value;
            if (this.callbacks.TryGetValue(address, out var list))
            {
                Action<string, object>[] targets;
                lock (list)
                {
                    // The list is copied under the lock and the callbacks run outside it, so a
                    // callback that registers or unregisters does not change the list while it is
                    // being enumerated.
                    targets = list.ToArray();
                }

                foreach (var callback in targets)
                {
                    callback(address, value);
                }
            }
        }

        public void RegisterCallback(string address, Action<string, object> callback)
        {
            // GetOrAdd creates the list the first time an address is followed. The same callback
            // added twice stays in the list twice.
            var list = this.callbacks.GetOrAdd(address, key => new List<Action<string, object>>());
            lock (list)
            {
                list.Add(callback);
            }
        }

        public void UnregisterCallback(string address, Action<string, object> callback)
        {
            if (this.callbacks.TryGetValue(address, out var list))
            {
                lock (list)
                {
                    list.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Returns a task that has already completed. An address missing from Values gives a
        /// faulted task with "unknown datapoint &lt;address&gt;".
        /// </summary>
        public Task<object> GetValueAsync(string address)
        {
            var source = new TaskCompletionSource<object>();
            if (this.Values.TryGetValue(address, out var value))
            {
                source.SetResult(value);
            }
            else
            {
                source.SetException(new InvalidOperationException("unknown datapoint " + address));
            }

            return source.Task;
        }

        public Task SetValueAsync(string address, object value)
        {
            // A value that is not a string throws InvalidCastException. The context test shows a
            // true bool arriving here as "1".
            this.Values[address] = (string)value;
            return Task.FromResult(true);
        }

        /// <summary>
        /// A message that is not an IDictionary&lt;string, object&gt; throws InvalidCastException.
        /// </summary>
        public void SendApplicationEvent(object message) => this.Events.Enqueue((IDictionary<string, object>)message);

        public Task SetAppValueAsync(string key, string value)
        {
            this.AppValues[key] = value;
            return Task.FromResult(true);
        }

        /// <summary>
        /// A missing key yields null, and the persistence service passes that null on after
        /// DeleteValue.
        /// </summary>
        public Task<string> GetAppValueAsync(string key) => Task.FromResult(this.AppValues.TryGetValue(key, out var value) ? value : null);

        /// <summary>
        /// The task's result tells whether a value was removed. A missing key is not an error.
        /// </summary>
        public Task DeleteAppValueAsync(string key) => Task.FromResult(this.AppValues.TryRemove(key, out _));
    }

    /// <summary>The engine's scheduler with a clock the test sets.</summary>
    internal sealed class Clock : MarshalByRefObjectDisposableBase, IInternalSchedulerService
    {
        private readonly List<Tuple<DateTime, SchedulerToken, Action>> actions = new List<Tuple<DateTime, SchedulerToken, Action>>();

        /// <summary>
        /// A fixed start time that the notification tests expect in their timestamps. Tests move it
        /// forward by assigning to it.
        /// </summary>
        public DateTime Now { get; set; } = new DateTime(2024, 1, 2, 3, 4, 5);

        /// <summary>
        /// Example: with Now at 03:04:05, a delay of 20 s gives a due time of 03:04:25.
        /// </summary>
        public SchedulerToken InvokeIn(TimeSpan delay, Action action) => this.InvokeAt(this.Now + delay, action);

        public SchedulerToken InvokeAt(DateTime dueTime, Action action)
        {
            var token = new SchedulerToken();
            // Only the due time, token and action are recorded here. Scheduled actions do not run
            // on their own, and advancing Now does not run them.
            this.actions.Add(Tuple.Create(dueTime, token, action));
            return token;
        }

        /// <summary>
        /// Removes every entry with an equal token and returns true if at least one was removed.
        /// </summary>
        public bool Remove(SchedulerToken schedulerToken) => this.actions.RemoveAll(action => action.Item2.Equals(schedulerToken)) > 0;
    }

    /// <summary>
    /// A debug listener that pauses the runtime before the node whose id equals PauseAt. It also
    /// counts the pauses and records each reported graph state.
    /// </summary>
    internal sealed class Stepper : IDebugListener
    {
        private int pauses;

        public event EventHandler SteppedNext;

        /// <summary>
        /// Volatile so that clearing it in Step is seen on the runtime's threads.
        /// </summary>
        public volatile string PauseAt;

        public int Pauses => this.pauses;

        public ConcurrentQueue<LogicGraphState> States { get; } = new ConcurrentQueue<LogicGraphState>();

        public bool BeforeExecuting(string nodeId)
        {
            // A null node id never pauses, even when PauseAt is also null.
            if (nodeId == null || nodeId != this.PauseAt)
            {
                return false;
            }

            // Interlocked keeps the count correct when several runtime threads call in at once.
            Interlocked.Increment(ref this.pauses);
            return true;
        }

        public void ReportState(string pageId, Guid graphId, LogicGraphState state) => this.States.Enqueue(state);

        public void Step()
        {
            // PauseAt is cleared before SteppedNext is raised, so later calls for the same node
            // return false and it is not held again.
            this.PauseAt = null;
            this.SteppedNext?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Builds a logic page as the graph files describe it: nodes keyed by their index.</summary>
    internal sealed class Graph
    {
        public const string Door = "Selsatia.Logic.G1Nodes.DoorcomStateNode";
        public const string Notification = "Selsatia.Logic.G1Nodes.NotificationNode";
        public const string Torredex = "LogicModule.Nodes.Torredex";

        /// <summary>
        /// A node's position in this list is its key in the page. The first node added gets key
        /// "0", and Connect uses this list to turn ids into keys.
        /// </summary>
        private readonly List<string> ids = new List<string>();

        public LogicGraph Page { get; } = new LogicGraph { PageName = "page", PageId = "p1" };

        /// <summary>
        /// config alternates keys and values, as in "Address", "door". An odd count throws
        /// IndexOutOfRangeException when the last key has no value.
        /// </summary>
        public Graph Node(string id, string fileId, string type, params object[] config)
        {
            var node = new NodeDescription(type, "1.0.0") { FileId = fileId, Id = id };
            for (int i = 0; i < config.Length; i += 2)
            {
                node.Config[(string)config[i]] = config[i + 1];
            }

            this.Page.Add(this.ids.Count.ToString(), node);
            this.ids.Add(id);
            return this;
        }

        /// <summary>
        /// Loads Feed from the "test" package and sets its Address and Type parameters.
        /// </summary>
        public Graph Feed(string id, string address, string type) => this.Node(id, "test", typeof(Feed).FullName, "Address", address, "Type", type);

        /// <summary>
        /// Both nodes must be added before they are connected. An id that was never added makes
        /// IndexOf return -1, so the port gets node key "-1".
        /// </summary>
        public Graph Connect(string from, string output, string to, string input)
        {
            this.Page.Add(
                new NodePort { NodeId = this.ids.IndexOf(from).ToString(), UniqueId = output },
                new NodePort { NodeId = this.ids.IndexOf(to).ToString(), UniqueId = input });
            return this;
        }
    }

    /// <summary>A logic runtime with the services the program registers, over an in-test GDS and clock.</summary>
    internal sealed class Engine : IDisposable
    {
        public Engine(int maxQueueLength = 10, bool nodeEvents = false, IDebugListener debugger = null)
        {
            // The Gds, Clock and Logger property initializers run before this constructor body, so
            // the instances passed here are the ones the test reads.
            this.Runtime = new LogicRuntime(Factory(this.Gds, this.Clock), this.Logger, new Extractor(), this.Gds, debugger, maxQueueLength, nodeEvents);
        }

        public Gds Gds { get; } = new Gds();

        public Clock Clock { get; } = new Clock();

        public Logger Logger { get; } = new Logger();

        public LogicRuntime Runtime { get; }

        /// <summary>
        /// Static so that tests can build a runtime or a node context without an Engine. The
        /// proxies receive the given Gds or Clock as constructor arguments.
        /// </summary>
        public static NodeContextFactory Factory(Gds gds, Clock clock)
        {
            var factory = new NodeContextFactory();
            factory.RegisterServiceCreator(typeof(ITypeService), typeof(TypeService));
            factory.RegisterServiceCreator(typeof(ISchedulerService), typeof(SchedulerDomainProxy), new object[] { clock });
            factory.RegisterServiceCreator(typeof(IDataPointService), typeof(DataPointDomainProxy), new object[] { gds, 5000 });
            factory.RegisterServiceCreator(typeof(IEditorService), typeof(NullEditorService));
            factory.RegisterServiceCreator(typeof(IPersistenceService), typeof(PersistenceService), new object[] { gds, 5000 });
            return factory;
        }

        /// <summary>
        /// Spins for up to 10 seconds and fails the test if the condition never becomes true,
        /// because the runtime handles changes asynchronously.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }

        public void Start(params Graph[] graphs)
        {
            // Every page is added before any runtime group starts.
            this.Runtime.AddLogicGraphs(graphs.Select(graph => graph.Page).ToArray());
            this.Runtime.StartupGraphRuntimeGroups();
        }

        public object Port(string node, string port)
        {
            var runtime = this.Runtime.GetNodeRuntime(node);
            // Searches inputs and then outputs by name. First throws when no port has that name,
            // and an undefined value comes back as null.
            return runtime.Inputs.Concat(runtime.Outputs).First(valueObject => valueObject.Name == port).Value;
        }

        public IDictionary<string, object> State(string node)
        {
            // Picks the state dictionary whose "key" is the node id. It throws when there is no
            // such node.
            return this.Runtime.GetNodeStates().Cast<IDictionary<string, object>>().First(state => (string)state["key"] == node);
        }

        public void Dispose()
        {
            this.Runtime.Dispose();
        }
    }
}
