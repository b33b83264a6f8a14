/*
 * Holds the graph runtimes of one AppDomain, builds node runtimes for them, and forwards each
 * graph's queued-event notice as one EventQueued raised with the group as sender. Graphs are added
 * by RegisterGraph, started by StartupGraphRuntimes, stepped by DoEvent, and disposed by
 * UnregisterAllGraphs or Dispose. The graph list has its own lock and is always read through a
 * copy, so callers iterate a snapshot while other threads add or remove graphs. Reflection data is
 * cached per assembly path and node type under a second lock that also guards the set of loaded
 * package ids. Node states are turned into nested dictionaries, arrays and serializable values
 * before they leave the group.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Interfaces;
    using LogicModule.Engine.Core.Debug;
    using LogicModule.Engine.Core.LogicPageModel;
    using LogicModule.ObjectModel;

    /// <summary>
    /// The graph runtimes of one AppDomain. The <see cref="LogicRuntime"/> creates one in each AppDomain and calls
    /// it from the main AppDomain, so what it returns can cross AppDomains.
    /// </summary>
    internal sealed class GraphRuntimeGroup : MarshalByRefObjectDisposableBase, INodeRuntimeFactory
    {
        /// <summary>
        /// Guarded by a lock on itself; readers use the Graphs snapshot rather than this list.
        /// </summary>
        private readonly List<GraphRuntime> graphs = new List<GraphRuntime>();
        /// <summary>
        /// Keyed by "assemblyPath|type"; its lock also guards loadedFiles.
        /// </summary>
        private readonly Dictionary<string, NodeReflectionData> reflectionData = new Dictionary<string, NodeReflectionData>();
        /// <summary>
        /// Holds package ids (FileId), not paths; a set, so many nodes from one package leave one
        /// entry.
        /// </summary>
        private readonly HashSet<string> loadedFiles = new HashSet<string>();
        private readonly INodeContextFactory nodeContextFactory;
        private readonly INodeExtractor nodeExtractor;
        private readonly ILogger logger;
        private readonly IGdsAdapter gdsAdapter;
        private readonly IDebugListener debugger;
        /// <summary>
        /// This value and the one below are passed unchanged to every GraphRuntime that
        /// RegisterGraph creates.
        /// </summary>
        private readonly int maxQueueLength;
        private readonly bool nodeEventsEnabled;

        internal GraphRuntimeGroup(
            INodeContextFactory nodeContextFactory,
            INodeExtractor nodeExtractor,
            ILogger logger,
            IGdsAdapter gdsAdapter,
            IDebugListener debugger,
            int maxQueueLength,
            bool nodeEventsEnabled)
        {
            this.nodeContextFactory = nodeContextFactory;
            this.nodeExtractor = nodeExtractor;
            this.logger = logger;
            this.gdsAdapter = gdsAdapter;
            this.debugger = debugger;
            this.maxQueueLength = maxQueueLength;
            this.nodeEventsEnabled = nodeEventsEnabled;
        }

        /// <summary>
        /// Raised when a graph of the group has queued an event.
        /// </summary>
        public event EventHandler EventQueued;

        /// <summary>
        /// Gets the ids of the node packages whose assemblies the group has loaded.
        /// </summary>
        public IEnumerable<string> LoadedFiles
        {
            get
            {
                // Same lock CreateNodeRuntime takes when it adds to loadedFiles.
                lock (this.reflectionData)
                {
                    // Returns a copy, so later loads do not change what the caller holds.
                    return this.loadedFiles.ToArray();
                }
            }
        }

        public IEnumerable<INodeRuntime> NodeRuntimes
        {
            // ToArray runs the query now rather than each time the caller enumerates.
            get { return this.Graphs.SelectMany(graph => graph.NodeRuntimes).ToArray(); }
        }

        private GraphRuntime[] Graphs
        {
            get
            {
                lock (this.graphs)
                {
                    // Copy taken inside the lock, so callers iterate without holding it.
                    return this.graphs.ToArray();
                }
            }
        }

        public void RegisterGraph(LogicGraph graph)
        {
            var graphRuntime = new GraphRuntime(this, graph, this.logger, this.gdsAdapter, this.debugger, this.maxQueueLength, this.nodeEventsEnabled);
            // Funnels the graph's EventQueued into this group's own event.
            graphRuntime.EventQueued += this.OnEventQueued;
            lock (this.graphs)
            {
                this.graphs.Add(graphRuntime);
            }
        }

        public void UnregisterAllGraphs()
        {
            GraphRuntime[] removed;
            lock (this.graphs)
            {
                // Copy and clear under the lock, then dispose outside it, so other threads see an
                // empty group at once.
                removed = this.graphs.ToArray();
                this.graphs.Clear();
            }

            foreach (var graph in removed)
            {
                // Detached first, so anything the graph raises while being disposed is no longer
                // forwarded.
                graph.EventQueued -= this.OnEventQueued;
                graph.Dispose();
            }
        }

        public void StartupGraphRuntimes()
        {
            foreach (var graph in this.Graphs)
            {
                graph.StartUp();
            }
        }

        /// <summary>
        /// Processes the next step of each graph.
        /// </summary>
        public GraphExecutionState DoEvent()
        {
            // Flags are ORed: one graph Busy (1) and another Paused (2) give 3; an empty group or
            // all Idle gives Idle (0).
            var state = GraphExecutionState.Idle;
            foreach (var graph in this.Graphs)
            {
                state |= graph.DoEvent();
            }

            return state;
        }

        public INodeRuntime GetNodeRuntime(string key)
        {
            // The earliest registered graph that knows the key wins; null if no graph does.
            return this.Graphs
                .Select(graph => graph.GetNodeRuntime(key))
                .FirstOrDefault(node => node != null);
        }

        /// <summary>
        /// Gets the states of the nodes, as dictionaries and arrays that can cross AppDomains.
        /// </summary>
        public IList<object> GetNodeStates()
        {
            return this.Graphs.SelectMany(graph => graph.GetNodeStates()).Select(ToCrossing).ToArray();
        }

        /// <summary>
        /// Lets the event processing go on for the graph that holds the node, after the debugger paused before it.
        /// </summary>
        public void TriggerGraphWithNode(string nodeId)
        {
            // An id no graph holds does nothing; a match raises the group-wide EventQueued, not
            // one for that graph alone.
            if (this.Graphs.Any(graph => graph.GetNodeRuntime(nodeId) != null))
            {
                this.OnEventQueued(this, EventArgs.Empty);
            }
        }

        public INodeRuntime CreateNodeRuntime(NodeDescription description)
        {
            var assemblyPath = this.nodeExtractor.GetNodeAssemblyPath(description.FileId, description.Type, description.Version);
            NodeReflectionData nodeReflectionData;
            lock (this.reflectionData)
            {
                // Path and type together, so the same type at two package paths gets two entries;
                // "a.dll" and "X.Y" give "a.dll|X.Y".
                var key = assemblyPath + "|" + description.Type;
                if (!this.reflectionData.TryGetValue(key, out nodeReflectionData))
                {
                    nodeReflectionData = new NodeReflectionData(description.Type, assemblyPath);
                    this.reflectionData.Add(key, nodeReflectionData);
                }

                // Recorded even when the reflection data was already cached.
                this.loadedFiles.Add(description.FileId);
            }

            // Each node gets its own context; GetNodeId lets its services look the node up in this
            // group's graphs.
            var context = this.nodeContextFactory.CreateNodeContext(this.GetNodeId);
            try
            {
                // Runs outside the lock, so a slow node constructor does not block other
                // creations.
                return nodeReflectionData.CreateNodeRuntime(context, description.Config);
            }
            catch
            {
                // On failure, services the context already created are released, and the original
                // exception is rethrown.
                var disposable = context as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }

                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.UnregisterAllGraphs();
            }

            base.Dispose(disposing);
        }

        private static object ToCrossing(object value)
        {
            // Strings are IEnumerable, so they must be caught here or they would become arrays of
            // chars.
            if (value == null || value is string)
            {
                return value;
            }

            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                // Keys become strings through ToString (int 1 gives "1"); two keys with the same
                // text make ToDictionary throw.
                return dictionary.Keys.Cast<object>().ToDictionary(key => key.ToString(), key => ToCrossing(dictionary[key]));
            }

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                return enumerable.Cast<object>().Select(ToCrossing).ToArray();
            }

            // Reached only by non-collection objects; serializable ones cross as they are.
            if (value.GetType().IsSerializable)
            {
                return value;
            }

            // Anything else becomes a dictionary of its public property values, each converted the
            // same way.
            return value.GetType().GetProperties().ToDictionary(property => property.Name, property => ToCrossing(property.GetValue(value, null)));
        }

        private string GetNodeId(ILogicNode node)
        {
            // Null when no graph holds the node.
            return this.Graphs
                .Select(graph => graph.GetNodeId(node))
                .FirstOrDefault(id => id != null);
        }

        private void OnEventQueued(object sender, EventArgs e)
        {
            // Local copy, so an unsubscribe between the check and the call cannot leave a null
            // handler.
            var handler = this.EventQueued;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
