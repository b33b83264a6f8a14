namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Interfaces;
    using LogicModule.Engine.Core.Debug;
    using LogicModule.Engine.Core.LogicPageModel;

    /// <summary>
    /// Runs a logic graph and all it's nodes.
    /// </summary>
    /// <threadsafety instance="true" />
    public class LogicRuntime : ILogicRuntime
    {
        /// <summary>
        /// In milliseconds: 20 seconds to wait for the event thread's first pause.
        /// </summary>
        private const int ThreadStartTimeout = 20000;

        /// <summary>
        /// Used to create the group by reflection in any AppDomain, the current one included.
        /// </summary>
        private static readonly string GraphRuntimeGroupAssemblyName = typeof(GraphRuntimeGroup).Assembly.FullName;
        private static readonly string GraphRuntimeGroupTypeName = typeof(GraphRuntimeGroup).FullName;

        private readonly INodeContextFactory nodeContextFactory;
        private readonly INodeExtractor nodeExtractor;
        private readonly ILogger logger;
        private readonly List<KeyValuePair<AppDomain, GraphRuntimeGroup>> groups = new List<KeyValuePair<AppDomain, GraphRuntimeGroup>>();
        private readonly EventProxy proxy;
        private readonly EventThread eventThread;
        private readonly IGdsAdapter gdsAdapter;
        private readonly Debugger debugger;
        private readonly int maxQueueLength;
        private readonly bool nodeEventsEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicRuntime" /> class.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="nodeExtractor">The node extractor.</param>
        /// <param name="gdsAdapter">The GDS adapter. Use this parameter to fine tune the parallelism of requests to a GDS device.</param>
        /// <param name="debugger">An object, where the runtime fires debug events.</param>
        /// <param name="maxQueueLength">The maximum length of the internal event queue. Set to 0 for unlimited length.</param>
        /// <param name="nodeEventsEnabled">Set it to <c>true</c> to enable node runtime event creation, otherwise set it to <c>false</c>.</param>
        /// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
        /// <exception cref="LogicRuntimeException">The EventThread was not started in a given timespan.</exception>
        public LogicRuntime(INodeContextFactory context, ILogger logger, INodeExtractor nodeExtractor, IGdsAdapter gdsAdapter, IDebugListener debugger, int maxQueueLength, bool nodeEventsEnabled)
        {
            if (nodeExtractor == null)
            {
                throw new ArgumentNullException("nodeExtractor");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // disposes must be reverse ordered from creation
            if (debugger != null)
            {
                // Created first so that Dispose releases it last.
                this.debugger = new Debugger(debugger, this);
            }

            this.maxQueueLength = maxQueueLength;
            this.nodeContextFactory = context;
            this.nodeExtractor = nodeExtractor;
            this.logger = logger;
            this.gdsAdapter = gdsAdapter;
            this.nodeEventsEnabled = nodeEventsEnabled;
            // 50 seconds unless the caller sets another value.
            this.MaximalNodeExecutionTime = TimeSpan.FromSeconds(50.0);

            // Must exist before CreateMainGroup, because CreateGroup subscribes the proxy to each
            // group's EventQueued.
            this.proxy = new EventProxy(this);
            this.CreateMainGroup();

            using (var waitHandle = new ManualResetEvent(false))
            {
                // Attached before the EventThread is created, so a pause raised as soon as the
                // thread runs is not missed. ProcessGraphRuntimes ends each pass by raising
                // EventProcessingPaused.
                EventHandler eventHandler = (sender, args) => waitHandle.Set();
                this.EventProcessingPaused += eventHandler;
                this.eventThread = new EventThread(logger, this.ProcessGraphRuntimes, "LogicRuntime EventLoop");

                // Wait until the EventThread has started
                bool eventThreadStarted = waitHandle.WaitOne(ThreadStartTimeout);
                // Detached so that later pauses do not Set the handle after the using block has
                // disposed it.
                this.EventProcessingPaused -= eventHandler;
                if (!eventThreadStarted)
                {
                    // The caller never receives this instance, so it is disposed here before the
                    // exception is thrown.
                    this.Dispose();
                    throw new LogicRuntimeException(LogMessages.EventThreadNotStarted);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicRuntime" /> class.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="nodeExtractor">The node extractor.</param>
        /// <param name="gdsAdapter">The GDS adapter. Use this parameter to fine tune the parallelism of requests to a GDS device.</param>
        /// <param name="maxQueueLength">The maximum length of the event queue per logic graph. Set to 0 for unlimited length.</param>
        /// <param name="nodeEventsEnabled">Set it to <c>true</c> to enable node runtime event creation, otherwise set it to <c>false</c>.</param>
        /// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
        /// <exception cref="LogicRuntimeException">The EventThread was not started in a given timespan.</exception>
        public LogicRuntime(INodeContextFactory context, ILogger logger, INodeExtractor nodeExtractor, IGdsAdapter gdsAdapter, int maxQueueLength, bool nodeEventsEnabled)
            : this(context, logger, nodeExtractor, gdsAdapter, null, maxQueueLength, nodeEventsEnabled)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicRuntime" /> class.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="nodeExtractor">The node extractor.</param>
        /// <param name="debugger">An implementation of a debugger.</param>
        /// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
        /// <exception cref="LogicRuntimeException">The EventThread was not started in a given timespan.</exception>
        /// <remarks>This constructor is for debugging purposes only!</remarks>
        public LogicRuntime(INodeContextFactory context, ILogger logger, INodeExtractor nodeExtractor, IDebugListener debugger)
            : this(context, logger, nodeExtractor, null, debugger, 5, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicRuntime" /> class.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="nodeExtractor">The node extractor.</param>
        /// <exception cref="ArgumentNullException">One of the parameter is null.</exception>
        /// <exception cref="LogicRuntimeException">The EventThread was not started in a given timespan.</exception>
        public LogicRuntime(INodeContextFactory context, ILogger logger, INodeExtractor nodeExtractor)
            : this(context, logger, nodeExtractor, null, null, 5, false)
        {
        }

        /// <summary>
        /// Gets or sets the maximal node execution time.
        /// </summary>
        /// <value>
        /// The maximal node running time.
        /// </value>
        public TimeSpan MaximalNodeExecutionTime { get; set; }

        /// <summary>
        /// Triggered when event processing is paused. This might happen if EventProcessingMode is set to SingleEvent or the queue is empty.
        /// </summary>
        public event EventHandler EventProcessingPaused;

        /// <summary>
        /// Removes all logic graphs.
        /// </summary>
        /// <exception cref="LogicRuntimeException">An exception has thrown while leaving a graph.</exception>
        public void RemoveAllLogicGraphs()
        {
            // Stopped so no graph is processed while it is being removed.
            this.eventThread.Stop();
            foreach (var pair in this.groups)
            {
                pair.Value.UnregisterAllGraphs();
            }

            this.eventThread.Start();
        }

        public bool RemoveAllLogicGraphs(IDictionary<int, IEnumerable<string>> newPackagesPerAppDomain)
        {
            if (newPackagesPerAppDomain == null)
            {
                // null is treated as an empty map.
                newPackagesPerAppDomain = new Dictionary<int, IEnumerable<string>>();
            }

            if (!newPackagesPerAppDomain.ContainsKey(0))
            {
                // If AppDomain 0 has no list, every package it loaded counts as no longer used.
                newPackagesPerAppDomain[0] = new string[0];
            }

            this.eventThread.Stop();

            // Example: loaded { A, B } and new { A } leaves B, so a restart is required. This is
            // computed before DisposeGraphs, which replaces group 0 with a new, empty main group.
            bool requireRestart = this.groups[0].Value.LoadedFiles.Except(newPackagesPerAppDomain[0]).Any();
            this.DisposeGraphs();

            // When a restart is required, the event thread stays stopped.
            if (!requireRestart)
            {
                this.eventThread.Start();
            }

            return requireRestart;
        }

        /// <summary>
        /// Adds the specified logic graphs. Upon registration newLogicGraph.NodeReflectionData gets set with the corresponding reflection data.
        /// </summary>
        /// <exception cref="ArgumentNullException">If logicGraphs parameter is null.</exception>
        /// <exception cref="ArgumentNullException">If one of the specified page models is invalid.</exception>
        /// <param name="logicGraphs">The logic graphs.</param>
        /// <exception cref="LogicRuntimeException">An exception has thrown while entering a graph for the first time.</exception>
        public void AddLogicGraphs(IEnumerable<LogicGraph> logicGraphs)
        {
            if (logicGraphs == null)
            {
                throw new ArgumentNullException("logicGraphs");
            }

            // All graphs are checked before any is registered, so an invalid graph leaves none of
            // the batch added.
            VerifyLogicGraphs(logicGraphs);

            foreach (LogicGraph newGraph in logicGraphs)
            {
                this.RegisterGraph(newGraph);
            }

            this.eventThread.Continue();
        }

        /// <summary>
        /// Starts up the graph runtime.
        /// </summary>
        /// <exception cref="LogicRuntimeException">An exception has thrown while entering a graph for the first time.</exception>
        /// <remarks>Do not call this twice.</remarks>
        public void StartupGraphRuntimeGroups()
        {
            this.logger.LogInfo(null, "Starting up graph runtimes of {0} graph runtime group(s).", this.groups.Count);
            foreach (var pair in this.groups)
            {
                pair.Value.StartupGraphRuntimes();
            }
        }

        /// <summary>
        /// Gets the node runtime identified by the given key.
        /// </summary>
        /// <param name="key">The node identifier.</param>
        /// <returns>
        /// The found node.
        /// </returns>
        public INodeRuntime GetNodeRuntime(string key)
        {
            return this.groups
                .Select(group => group.Value.GetNodeRuntime(key))
                .FirstOrDefault(node => node != null);
        }

        /// <summary>
        /// Gets all the node runtimes.
        /// </summary>
        /// <value>
        /// The node runtimes.
        /// </value>
        public IEnumerable<INodeRuntime> NodeRuntimes
        {
            // Lazy: the groups are read when the caller enumerates, not here.
            get { return this.groups.SelectMany(kvp => kvp.Value.NodeRuntimes); }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Order: the event thread first, so nothing runs while graphs are disposed. Then
                // the graphs, without a new main group, then the proxy and the factory. The
                // debugger comes last, the reverse of creation.
                this.eventThread.Dispose();
                this.DisposeGraphs(false);
                this.proxy.Dispose();
                this.nodeContextFactory.Dispose();
                if (this.debugger != null)
                {
                    this.debugger.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws for the first node with a blank key, type, FileId or version. Whitespace-only
        /// values count as blank.
        /// </summary>
        private static void VerifyLogicGraphs(IEnumerable<LogicGraph> logicGraphs)
        {
            foreach (LogicGraph pageModel in logicGraphs)
            {
                foreach (var item in pageModel.NodeDescriptions)
                {
                    if (string.IsNullOrWhiteSpace(item.Key))
                    {
                        throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "A node name was empty in page {0}", pageModel.PageName));
                    }

                    if (string.IsNullOrWhiteSpace(item.Value.Type))
                    {
                        throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "No type name specified for node {0} in page {1}.", item.Key, pageModel.PageName));
                    }

                    if (string.IsNullOrWhiteSpace(item.Value.FileId))
                    {
                        throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "No file name specified for node {0} in page {1}.", item.Key, pageModel.PageName));
                    }

                    if (string.IsNullOrWhiteSpace(item.Value.Version))
                    {
                        throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "No version specified for node {0} in page {1}.", item.Key, pageModel.PageName));
                    }
                }
            }
        }

        private void CreateMainGroup()
        {
            var appDomain = AppDomain.CurrentDomain;
            this.groups.Add(new KeyValuePair<AppDomain, GraphRuntimeGroup>(appDomain, this.CreateGroup(appDomain)));
        }

        private GraphRuntimeGroup CreateGroup(AppDomain appDomain)
        {
            // The binding flags include NonPublic because the constructor is internal. In another
            // AppDomain this returns a proxy, so every argument must be serializable or a
            // MarshalByRefObject.
            var graphRuntimeGroup = (GraphRuntimeGroup)appDomain.CreateInstanceAndUnwrap(
                GraphRuntimeGroupAssemblyName,
                GraphRuntimeGroupTypeName,
                false,
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                null,
                new object[] { this.nodeContextFactory, this.nodeExtractor, this.logger, this.gdsAdapter, this.debugger, this.maxQueueLength, this.nodeEventsEnabled },
                null,
                null);
            // The MarshalByRef proxy is subscribed rather than this runtime, so calls from another
            // AppDomain come back to this one through the proxy.
            graphRuntimeGroup.EventQueued += this.proxy.TriggerEventQueueIfPaused;
            return graphRuntimeGroup;
        }

        private void DisposeGraphs(bool createMainGroup = true)
        {
            foreach (var pair in this.groups)
            {
                // Unsubscribed before disposing, so a disposed group cannot trigger the queue.
                pair.Value.EventQueued -= this.proxy.TriggerEventQueueIfPaused;
                pair.Value.Dispose();
                // The main AppDomain is never unloaded, so assemblies loaded there stay loaded.
                // That is why RemoveAllLogicGraphs may require a restart. Unloading any other
                // AppDomain releases the assemblies loaded in it.
                if (pair.Key != AppDomain.CurrentDomain)
                {
                    AppDomain.Unload(pair.Key);
                }
            }

            this.groups.Clear();

            if (createMainGroup)
            {
                this.CreateMainGroup();
            }
        }

        private void RegisterGraph(LogicGraph newLogicGraph)
        {
            KeyValuePair<AppDomain, GraphRuntimeGroup> pair;
            // A new AppDomain is appended whenever the id is not below the number of groups. Ids
            // therefore match list indexes only if they arrive in ascending order without gaps.
            // Example: with 1 group, id 3 creates AppDomain "3" at index 1, and a later id 1 then
            // goes into that same AppDomain.
            if (newLogicGraph.AppDomainId >= this.groups.Count)
            {
                var appDomain = AssemblyResolver.CreateAppDomain(
                    newLogicGraph.AppDomainId.ToString(CultureInfo.InvariantCulture),
                    AppDomain.CurrentDomain.BaseDirectory,
                    null);
                pair = new KeyValuePair<AppDomain, GraphRuntimeGroup>(appDomain, this.CreateGroup(appDomain));
                // Locked because ProcessGraphRuntimes copies the list under this lock on the event
                // thread.
                lock (this.groups)
                {
                    this.groups.Add(pair);
                }
            }
            else
            {
                pair = this.groups[newLogicGraph.AppDomainId];
            }

            pair.Value.RegisterGraph(newLogicGraph);
        }

        /// <summary>
        /// Called after the debugger steps on. Each group raises EventQueued if one of its graphs
        /// holds the paused node.
        /// </summary>
        private void DebuggerOnSteppedNext(string lastPausedNode)
        {
            // Activate all nodes and let the event queue run.
            foreach (var pair in this.groups)
            {
                pair.Value.TriggerGraphWithNode(lastPausedNode);
            }

            this.OnEventProcessingPaused();
        }

        private TimeSpan ProcessGraphRuntimes()
        {
            var processing = GraphExecutionState.Idle;
            do
            {
                // Reset on each pass. The loop repeats while any group reported Busy.
                processing = GraphExecutionState.Idle;
                KeyValuePair<AppDomain, GraphRuntimeGroup>[] groupsCopy;
                lock (this.groups)
                {
                    groupsCopy = this.groups.ToArray();
                }

                foreach (KeyValuePair<AppDomain, GraphRuntimeGroup> pair in groupsCopy)
                {
                    processing |= pair.Value.DoEvent();
                    // While the debugger is paused, the remaining groups are skipped for this
                    // pass. The loop still repeats if the state so far includes Busy.
                    if (this.debugger != null && this.debugger.IsPaused)
                    {
                        break;
                    }
                }
            }
            while (processing.HasFlag(GraphExecutionState.Busy));

            // Raised at the end of every pass. The constructor waits for the first one to know the
            // thread has started.
            this.OnEventProcessingPaused();

            return TimeSpan.FromSeconds(30.0);
        }

        private void TriggerEventQueueIfPaused()
        {
            // While paused, a queued event only republishes the pause. The queue is not resumed.
            if (this.debugger != null && this.debugger.IsPaused)
            {
                // To send the state by debugger, but don't change the state.
                this.OnEventProcessingPaused();
            }
            else
            {
                this.eventThread.Continue();
            }
        }

        private void OnEventProcessingPaused()
        {
            var handler = this.EventProcessingPaused;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the state of the nodes.
        /// </summary>
        /// <returns>The list of the nodes and their state.</returns>
        /// <remarks>The return value is a list of (anonymous type) objects which contains the node id and its state.</remarks>
        public IList<object> GetNodeStates()
        {
            List<object> states = new List<object>();

            foreach (var pair in this.groups)
            {
                states.AddRange(pair.Value.GetNodeStates());
            }

            return states;
        }

        /// <summary>
        /// Used to forward Debugger events to new AppDomains.
        /// </summary>
        private class Debugger : MarshalByRefObjectDisposableBase, IDebugListener
        {
            private readonly IDebugListener debugListener;
            private readonly LogicRuntime runtime;
            private string lastPausedNode;

            public Debugger(IDebugListener debugListener, LogicRuntime runtime)
            {
                this.debugListener = debugListener;
                this.runtime = runtime;
                this.debugListener.SteppedNext += this.OnSteppedNext;
            }

            /// <summary>
            /// In-between AppDomains, no EventHandlers are allowed! (Serialization of event is not allowed)
            /// </summary>
            event EventHandler IDebugListener.SteppedNext
            {
                // Subscriptions made through this wrapper are ignored. Steps reach the runtime
                // only through OnSteppedNext on the wrapped listener.
                add { }
                remove { }
            }

            public bool IsPaused
            {
                // Paused while a node id is remembered. OnSteppedNext clears it.
                get { return this.lastPausedNode != null; }
            }

            public bool BeforeExecuting(string nodeId)
            {
                bool result = this.debugListener.BeforeExecuting(nodeId);
                // Set only when the listener asks for a pause. A false result leaves an earlier
                // pause in place.
                if (result)
                {
                    this.lastPausedNode = nodeId;
                }

                // A null node id also triggers the event queue, or only a pause report while
                // paused.
                if (nodeId == null)
                {
                    this.runtime.TriggerEventQueueIfPaused();
                }

                return result;
            }

            public void ReportState(string pageId, Guid graphId, LogicGraphState state)
            {
                this.debugListener.ReportState(pageId, graphId, state);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                this.debugListener.SteppedNext -= this.OnSteppedNext;
            }

            private void OnSteppedNext(object sender, EventArgs args)
            {
                // Cleared before the runtime is called, so IsPaused is false while the groups are
                // triggered and the queue can resume.
                string localLastPausedNode = this.lastPausedNode;
                this.lastPausedNode = null;
                this.runtime.DebuggerOnSteppedNext(localLastPausedNode);
            }
        }

        /// <summary>
        /// Event proxy to listen to events in multiple Appdomains.
        /// </summary>
        /// <threadsafety static="true" instance="true" />
        private class EventProxy : MarshalByRefObjectDisposableBase
        {
            /// <summary>
            /// Not readonly, because Dispose sets it to null so the proxy no longer refers to the
            /// runtime.
            /// </summary>
            private LogicRuntime runtime;

            public EventProxy(LogicRuntime runtime)
            {
                this.runtime = runtime;
            }

            public void TriggerEventQueueIfPaused(object sender, EventArgs e)
            {
                this.runtime.TriggerEventQueueIfPaused();
            }

            protected override void Dispose(bool disposing)
            {
                this.runtime = null;
                base.Dispose(disposing);
            }
        }
    }
}
