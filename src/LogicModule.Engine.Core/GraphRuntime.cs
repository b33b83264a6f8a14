/*
 * Runs one page's logic graph as a chain of node runtimes, executed in the order the graph lists
 * them, with one output change handled per call to DoEvent. The constructor creates a runtime per
 * node and builds a lookup from each connected output port to the input ports it feeds. Output
 * changes raised during a node's Execute go straight to the connected inputs. Changes raised at
 * any other time go into a bounded event queue. DoEvent then takes one event, finalizes it on the
 * node that raised it and walks the rest of the chain, executing every node whose inputs are all
 * defined and changed. Any node failure records an error per node key and, except for input
 * assignment, disables the graph for good.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using LogicModule.Engine.Core.Debug;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.Engine.Core.LogicPageModel;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Engine.Core
{
    /// <summary>
    /// Calls into node code always go through RunNodeCodeSafely, so node exceptions become logged
    /// errors and Idle states instead of propagating to the caller.
    /// </summary>
    internal sealed class GraphRuntime : IGraphRuntime, IDisposable
    {
        /// <summary>
        /// Guards only the running flag, so DoEvent can refuse a second concurrent entry without
        /// holding the lock during execution.
        /// </summary>
        private readonly object executeLock = new object();
        /// <summary>
        /// Keeps the execution order; the cursor walks this list, so the position of a node decides
        /// when it runs relative to the nodes it feeds.
        /// </summary>
        private readonly LinkedList<KeyValuePair<string, INodeRuntimeInternal>> nodeRuntimes =
            new LinkedList<KeyValuePair<string, INodeRuntimeInternal>>();
        /// <summary>
        /// Holds the most recent failure message per node key; later failures for the same key
        /// overwrite it, and GetNodeStates reads it.
        /// </summary>
        private readonly Dictionary<string, string> nodeErrors = new Dictionary<string, string>();
        private readonly string pageName;
        private readonly string pageId;
        private readonly Guid graphId;
        private readonly ILogger logger;
        private readonly GraphEventQueue eventQueue;
        private readonly IGdsAdapter gdsAdapter;
        private IDebugListener debugger;
        /// <summary>
        /// Points at the node being executed. It persists across DoEvent calls so a debugger pause
        /// or a blocking output can resume from that node.
        /// </summary>
        private LinkedListNode<KeyValuePair<string, INodeRuntimeInternal>> currentRuntimeCursor;
        /// <summary>
        /// Maps a source output port object to every input port object wired to it; a port with no
        /// connections yields an empty sequence.
        /// </summary>
        private ILookup<IValueObject, IValueObject> affectedOutputs;
        private bool disposed;
        /// <summary>
        /// Set when the debugger asked to stop before a node, so the next DoEvent resumes from the
        /// cursor instead of dequeuing a new event.
        /// </summary>
        private bool pending;
        /// <summary>
        /// True while a DoEvent call is inside DoInternalEvent; guarded by executeLock.
        /// </summary>
        private bool running;

        /// <summary>
        /// Convenience overload with no GDS adapter, a queue length of 5 and node events disabled;
        /// SendNodeEvent does nothing without an adapter.
        /// </summary>
        public GraphRuntime(
            INodeRuntimeFactory nodeRuntimeFactory,
            LogicGraph graph,
            ILogger logger,
            IDebugListener debugger)
            : this(
                nodeRuntimeFactory,
                graph,
                logger,
                null,
                debugger,
                5,
                false)
        {
        }

        public GraphRuntime(
            INodeRuntimeFactory nodeRuntimeFactory,
            LogicGraph graph,
            ILogger logger,
            IGdsAdapter gdsAdapter,
            IDebugListener debugger,
            int maxQueueLength,
            bool nodeEventsEnabled)
        {
            // The graph and the factory are required; logger, adapter and debugger are stored as
            // given.
            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }

            if (nodeRuntimeFactory == null)
            {
                throw new ArgumentNullException("nodeRuntimeFactory");
            }

            // maxQueueLength bounds the queue; when Add exceeds it, an older event comes back as
            // dropped and is reported in QueueEvent.
            this.eventQueue = new GraphEventQueue(maxQueueLength);
            this.logger = logger;
            this.gdsAdapter = gdsAdapter;
            this.debugger = debugger;
            this.pageName = graph.PageName;
            this.pageId = graph.PageId;
            // A fresh id per runtime instance, so debugger state reports can tell two runtimes of
            // the same page apart.
            this.graphId = Guid.NewGuid();
            this.NodeEventsEnabled = nodeEventsEnabled;
            // Creation must come first: the connection lookup resolves ports through the runtimes
            // created here, keyed by the graph's node description keys.
            var nodeRuntimesDictionary = this.CreateNodeRuntimes(graph, nodeRuntimeFactory);
            this.ConnectInputsAndOutputs(graph, nodeRuntimesDictionary);
        }

        /// <summary>
        /// Gets the current node runtime during execute.
        /// </summary>
        INodeRuntime IGraphRuntime.CurrentNodeRuntime =>
            this.currentRuntimeCursor == null ? null : this.currentRuntimeCursor.Value.Value;

        /// <summary>
        /// Gets a timestamp that shows when the
        /// current node started executing.
        /// </summary>
        public DateTime NodeExecutionStartTime { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if node events is enabled
        /// during runtime execution.
        /// </summary>
        public bool NodeEventsEnabled { get; set; }

        /// <summary>
        /// Set only by Disable after a failing node call; the shown code never clears it, so a
        /// disabled graph stays idle and ignores new events.
        /// </summary>
        internal bool IsDisabled { get; private set; }

        /// <summary>
        /// Exposes the runtimes in execution order, without their keys.
        /// </summary>
        public IEnumerable<INodeRuntime> NodeRuntimes
        {
            get { return this.nodeRuntimes.Select(kvp => kvp.Value); }
        }

        /// <summary>
        /// Calls StartUp on every node, walking the chain from last to first. A failure disables
        /// the graph, but the loop still visits the remaining nodes.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "this wraps foreign code.")]
        public void StartUp()
        {
            for (var node = this.nodeRuntimes.Last; node != null; node = node.Previous)
            {
                var nodeRuntime = node.Value.Value;
                this.RunNodeCodeSafely(
                    nodeRuntime.StartUp,
                    nodeRuntime,
                    node.Value.Key,
                    null,
                    true,
                    LogMessages.OutputOutOfRangeAtStartup,
                    LogMessages.UnknownNodeExceptionAtStartup);
            }
        }

        /// <summary>
        /// Disposes every node runtime, empties the chain and error map, and makes later queued
        /// events throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Processes the next step of the graph.
        /// </summary>
        public GraphExecutionState DoEvent()
        {
            // Returns Busy immediately when another call is already running, so a caller polling
            // from several threads never executes the graph twice at once.
            GraphExecutionState state;
            lock (this.executeLock)
            {
                if (this.running)
                {
                    return GraphExecutionState.Busy;
                }

                // Claimed under the lock and released in the finally block, so an exception from
                // DoInternalEvent cannot leave the runtime permanently Busy.
                this.running = true;
            }

            try
            {
                state = this.DoInternalEvent();
            }
            finally
            {
                lock (this.executeLock)
                {
                    this.running = false;
                }
            }

            return state;
        }

        /// <summary>
        /// Gets the runtime for the node with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The node runtime.</returns>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope",
            Justification = "This is a factory method.")]
        public INodeRuntime GetNodeRuntime(string key)
        {
            // A default pair has a null key, so an unknown key falls through to null; a registered
            // empty key is also treated as not found.
            var kvp = nodeRuntimes.FirstOrDefault(pair => pair.Key == key);
            if (!string.IsNullOrEmpty(kvp.Key))
            {
                // Each call wraps the runtime in a new proxy rather than returning the internal
                // runtime.
                return new NodeRuntimeProxy(kvp.Value);
            }

            return null;
        }

        /// <summary>Gets the Node id.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The node id.</returns>
        internal string GetNodeId(ILogicNode node)
        {
            // Compares node references, not ids; returns null when no runtime holds the node.
            return nodeRuntimes
                .Where(nodeRuntime => nodeRuntime.Value.Node == node)
                .Select(nodeRuntime => nodeRuntime.Key).FirstOrDefault();
        }

        /// <summary>
        /// A port counts as undefined only when it exists and its value is still null; a null port
        /// counts as defined.
        /// </summary>
        private static bool IsPortUndefined(IValueObject port)
        {
            return port != null && port.Value == null;
        }

        /// <summary>
        /// Chooses what this step does. A disabled graph returns Idle. A blocked queue reports
        /// Blocked. An empty queue with nothing pending reports EmptyQueue. Otherwise one event is
        /// dequeued, or, when pending, no event is taken and execution resumes at the paused node.
        /// </summary>
        private GraphExecutionState DoInternalEvent()
        {
            if (this.IsDisabled)
            {
                return GraphExecutionState.Idle;
            }

            OutputChangedEventArgs eventArgs = null;

            // None means work should go ahead; any other value ends this step as Idle after
            // reporting it to the debugger.
            var graphState = LogicGraphState.None;
            // The queue is shared with QueueEvent, which can be called from node code outside
            // DoEvent, so every queue access takes this lock.
            lock (this.eventQueue)
            {
                if (this.eventQueue.IsBlocked)
                {
                    // Currently blocked, wait until next execution.
                    graphState = LogicGraphState.Blocked;
                }
                else if (this.eventQueue.Count == 0 && !this.pending)
                {
                    graphState = LogicGraphState.EmptyQueue;
                }
                else if (!this.pending)
                {
                    // Only one event is taken per call; the rest wait for later DoEvent calls.
                    eventArgs = this.eventQueue.Dequeue();
                }
            }

            if (graphState != LogicGraphState.None)
            {
                this.ReportState(graphState);
                return GraphExecutionState.Idle;
            }

            if (eventArgs != null)
            {
                this.LogEventTime(eventArgs);
            }

            var timeNow = DateTime.UtcNow;
            // A null eventArgs here means a resume after a debugger pause.
            var result = this.ContinueEvent(eventArgs);

            // Reports queue state after the step, since events queued during execution may have
            // refilled it.
            this.ReportState(this.eventQueue.Count == 0 ? LogicGraphState.EmptyQueue : LogicGraphState.FilledQueue);

            this.logger.LogDebug(null, LogMessages.GraphExecutionTime, DateTime.UtcNow - timeNow);
            return result;
        }

        /// <summary>
        /// Logs queue length and how long the event waited, computed as now minus its QueueTime;
        /// nothing is logged unless the logger is at Debug level.
        /// </summary>
        private void LogEventTime(OutputChangedEventArgs eventArgs)
        {
            if (this.logger != null && this.logger.LogLevel == LogLevel.Debug)
            {
                this.logger.LogDebug(null, LogMessages.EventQueueCount, this.eventQueue.Count);
                if (eventArgs != null)
                {
                    this.logger.LogDebug(null, LogMessages.QueuedTimeOfEvent, DateTime.UtcNow - eventArgs.QueueTime);
                }
            }
        }

        /// <summary>
        /// Forwards a state change to the debugger when one is attached; after Dispose the debugger
        /// is null and reports stop.
        /// </summary>
        private void ReportState(LogicGraphState state)
        {
            if (this.debugger != null)
            {
                this.debugger.ReportState(this.pageId, this.graphId, state);
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleared first so no state report reaches the debugger while node runtimes are
                // being disposed.
                this.debugger = null;

                foreach (var nodeRuntime in this.nodeRuntimes.Select(pair => pair.Value))
                {
                    nodeRuntime.Dispose();
                }

                if (this.nodeRuntimes != null)
                {
                    this.nodeRuntimes.Clear();
                }

                if (this.nodeErrors != null)
                {
                    this.nodeErrors.Clear();
                }

                // QueueEvent checks this flag and throws once it is set.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Joins the data with single spaces, so ("EventQueue", 3, "Queued") logs category
        /// EventQueue with text "3 Queued".
        /// </summary>
        private void LogStatus(string category, params object[] data)
        {
            if (this.logger == null || this.logger.LogLevel != LogLevel.Debug)
            {
                return;
            }

            var location = new Location(this.pageName);
            this.logger.LogDebug(location, LogMessages.StateMessage, category, string.Join(" ", data));
        }

        /// <summary>
        /// Returns runtimes keyed by the graph's dictionary keys for wiring, while the chain stores
        /// each runtime under its description's Id.
        /// </summary>
        private Dictionary<string, INodeRuntimeInternal> CreateNodeRuntimes(LogicGraph graph, INodeRuntimeFactory nodeRuntimeFactory)
        {
            var nodeRuntimesDictionary = new Dictionary<string, INodeRuntimeInternal>();
            // Any creation failure aborts the whole constructor with a GraphRuntimeException
            // carrying page and node location, so a partly built graph is never returned.
            foreach (var pair in graph.NodeDescriptions)
            {
                try
                {
                    var nodeRuntime = (INodeRuntimeInternal)nodeRuntimeFactory.CreateNodeRuntime(pair.Value);
                    nodeRuntimesDictionary.Add(pair.Key, nodeRuntime);
                    // Appending in enumeration order fixes the execution order of the chain.
                    this.nodeRuntimes.AddLast(new KeyValuePair<string, INodeRuntimeInternal>(pair.Value.Id, nodeRuntime));
                    // Routes each output change by whether it happened inside Execute or
                    // FinalizeExecute. Inside, it updates connected inputs at once so later nodes
                    // in the same pass see it. Outside, it becomes a queued event for a later
                    // DoEvent.
                    nodeRuntime.OutputChanged += (sender, eventArgs) =>
                    {
                        if (eventArgs.IsInExecute)
                        {
                            this.UpdateConnected(eventArgs.Port, eventArgs.NewValue);
                        }
                        else
                        {
                            this.QueueEvent(eventArgs);
                        }
                    };
                }
                catch (LogicNodeException e)
                {
                    // Specific node and package loader failures get their own messages; the final
                    // catch formats the whole exception, not just its message.
                    var message = string.Format(
                        CultureInfo.InvariantCulture, LogMessages.NodeCreationException, pair.Key, this.pageName, e.Message);
                    throw new GraphRuntimeException(new Location(this.pageName, pair.Key), message, e);
                }
                catch (NodePackageException e)
                {
                    var message = string.Format(
                        CultureInfo.InvariantCulture, LogMessages.NodePackageLoaderException, pair.Value.Type,
                        pair.Value.Version, e.Message);
                    throw new GraphRuntimeException(new Location(this.pageName, pair.Key), message, e);
                }
                catch (Exception e)
                {
                    var message = string.Format(
                        CultureInfo.InvariantCulture, LogMessages.UnknownNodeCreationException, pair.Key, this.pageName, e);
                    throw new GraphRuntimeException(new Location(this.pageName, pair.Key), message, e);
                }
            }

            return nodeRuntimesDictionary;
        }

        /// <summary>
        /// Builds the output-to-input lookup. Both ends are matched by comparing port Name with the
        /// connection's UniqueId. An unknown node id or port name throws here and fails
        /// construction.
        /// </summary>
        private void ConnectInputsAndOutputs(LogicGraph graph, Dictionary<string, INodeRuntimeInternal> nodeRuntimesDictionary)
        {
            this.affectedOutputs = graph.Connections.ToLookup(
                kvp => nodeRuntimesDictionary[kvp.Key.NodeId].Outputs.First(x => Equals(x.Name, kvp.Key.UniqueId)),
                kvp => nodeRuntimesDictionary[kvp.Value.NodeId].Inputs.First(x => Equals(x.Name, kvp.Value.UniqueId)));
        }

        /// <summary>
        /// Runs on the thread that raised the output change, which need not be the DoEvent thread.
        /// </summary>
        private void QueueEvent(OutputChangedEventArgs eventArgs)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("GraphRuntime", "Graph runtime has been disposed.");
            }

            // Events raised after the graph was disabled are silently discarded.
            if (this.IsDisabled)
            {
                return;
            }

            int eventQueueCount;
            OutputChangedEventArgs droppedEvent;
            lock (this.eventQueue)
            {
                // Add may push out an older event to stay within the queue limit; the dropped
                // event is returned so it can be logged outside the lock.
                droppedEvent = this.eventQueue.Add(eventArgs);
                eventQueueCount = this.eventQueue.Count;
            }

            if (droppedEvent != null)
            {
                this.ReportDroppedEvent(droppedEvent);
            }

            this.ReportState(LogicGraphState.FilledQueue);
            this.LogStatus("EventQueue", eventQueueCount, "Queued");
            // Raised outside the queue lock so subscribers can call DoEvent without contending for
            // it.
            this.OnEventQueued();
        }

        /// <summary>
        /// Logs a warning naming the page, node, port and lost value of the dropped event; the node
        /// key is null if its runtime is no longer in the chain.
        /// </summary>
        private void ReportDroppedEvent(OutputChangedEventArgs droppedEvent)
        {
            var nodeToDropEvent = this.nodeRuntimes.FirstOrDefault(pair => pair.Value == droppedEvent.NodeRuntime);
            var location = new Location(this.pageName, nodeToDropEvent.Key, droppedEvent.Port.Name);

            this.logger.LogWarning(location,
                string.Format(CultureInfo.InvariantCulture, LogMessages.DroppedEvent, location.Page, location.Node,
                    location.Port, droppedEvent.NewValue));
        }

        /// <summary>
        /// Continues the event chain. Executes all nodes with changed inputs until one sets an output. If a node sets an
        /// output it will break the chain and wait for the next execution loop.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "This method encapsulates foreign code.")]
        [SuppressMessage(
            "Microsoft.Maintainability", 
            "CA1502",
            Justification = "In development")]
        private GraphExecutionState ContinueEvent(OutputChangedEventArgs eventArgs)
        {
            // An incoming event first lets the node that raised it finish, by calling
            // FinalizeExecute with the changed port and value. The walk then starts just after
            // that node, since only later nodes in the chain are visited.
            if (eventArgs != null)
            {
                // Finds the chain node holding the raising runtime. If none holds it, the cursor
                // is null, the id is empty and the loop below is skipped.
                this.currentRuntimeCursor =
                    this.nodeRuntimes.Find(this.nodeRuntimes.FirstOrDefault(x => x.Value == eventArgs.NodeRuntime));
                var runtime = eventArgs.NodeRuntime;
                var id = this.currentRuntimeCursor == null ? string.Empty : this.currentRuntimeCursor.Value.Key;
                if (!this.RunNodeCodeSafely(
                    () => runtime.FinalizeExecute(eventArgs.Port, eventArgs.NewValue),
                    runtime,
                    id,
                    eventArgs.Port.Name,
                    true,
                    LogMessages.OutputOutOfRange,
                    LogMessages.UnknownNodeExceptionAtFinalizingExecute))
                {
                    // FinalizeExecute failed; the graph has been disabled and this step ends.
                    return GraphExecutionState.Idle;
                }

                if (this.NodeEventsEnabled)
                {
                    this.SendNodeEvent(id, runtime, false, true);
                }

                runtime.UpdateLastExecuteTime();

                // Advance the chain one step after executing finalize execute.
                if (this.currentRuntimeCursor != null)
                {
                    // Without this step the raising node would be checked again right away in the
                    // loop.
                    this.currentRuntimeCursor = this.currentRuntimeCursor.Next;
                }
            }

            // Timestamps the start of each node's turn; it is reset after every step of the loop,
            // including skipped nodes.
            this.NodeExecutionStartTime = DateTime.UtcNow;
            while (this.currentRuntimeCursor != null)
            {
                var nextNode = this.currentRuntimeCursor;
                var nextRuntime = nextNode.Value.Value;
                var key = nextNode.Value.Key;
                // A node runs only when none of its inputs is undefined and at least one input
                // changed; other nodes are passed over without executing.
                if (!nextRuntime.Inputs.Any(IsPortUndefined) && nextRuntime.HasChangedInputs)
                {
                    // The debugger can stop the walk before this node; pending keeps the cursor
                    // here, so the next DoEvent asks the debugger again for the same node.
                    if (this.CallDebugger())
                    {
                        this.pending = true;
                        return GraphExecutionState.Paused;
                    }

                    this.pending = false;
                    this.logger.LogDebug(new Location(this.pageName, key), LogMessages.ExecutingNode, key);
                    if (this.NodeEventsEnabled)
                    {
                        this.SendNodeEvent(key, nextRuntime, true, false);
                    }

                    // Reset the wasSet flag before execute. Since this flag indicates whether or not an output port have been changed during execute.
                    foreach (var output in nextRuntime.Outputs)
                    {
                        // WasSet is read after Execute to find which outputs this run touched, so
                        // stale flags from an earlier run must be cleared first.
                        output.WasSet = false;
                    }

                    // Execute the node.
                    if (!this.RunNodeCodeSafely(
                        nextRuntime.Execute,
                        nextRuntime,
                        key,
                        null,
                        true,
                        LogMessages.OutputOutOfRange,
                        LogMessages.UnknownNodeExceptionAtExecute))
                    {
                        // Execute threw; the error is recorded, the graph is disabled and the
                        // cursor stays on this node.
                        return GraphExecutionState.Idle;
                    }

                    nextRuntime.UpdateLastExecuteTime();

                    // Check and remember affected outputs.
                    var blockingOutputs = nextRuntime.Outputs
                        .Where(output => IsPortUndefined(output) && output.WasSet && this.affectedOutputs.Contains(output))
                        .ToArray();

                    // Blocking outputs are ones this run marked as set, that still have no value,
                    // and that feed at least one connection. While they are registered the queue
                    // reports blocked, and the cursor stays on this node.
                    if (blockingOutputs.Length != 0)
                    {
                        // Block work until new outputs have been propagated.
                        lock (this.eventQueue)
                        {
                            this.eventQueue.AddBlockingOutputs(blockingOutputs);
                        }

                        foreach (var output in blockingOutputs)
                        {
                            this.logger.LogDebug(new Location(this.pageName, key, output.Name), LogMessages.GraphWillBeBlocked);
                        }

                        // Returns without advancing, so the walk does not continue past a node
                        // whose outputs downstream nodes still wait for.
                        return GraphExecutionState.Busy;
                    }

                    if (this.NodeEventsEnabled && nextRuntime.Outputs.Count > 0)
                    {
                        // Output events are sent only when at least one output received a value
                        // during this run.
                        if (nextRuntime.Outputs.Any(o => o.HasValue && o.WasSet))
                        {
                            this.SendNodeEvent(key, nextRuntime, false, true);
                        }
                    }
                }

                // Advance the chain one step.
                if (this.currentRuntimeCursor != null)
                {
                    // Also reached for nodes that were skipped, so every node in the chain is
                    // visited once per walk.
                    this.currentRuntimeCursor = this.currentRuntimeCursor.Next;
                }

                this.NodeExecutionStartTime = DateTime.UtcNow;
            }

            // Debug last node.
            this.CallDebugger();

            // The end of the walk: the cursor is null, so the debugger call above is made with a
            // null id and never pauses.
            return GraphExecutionState.Busy;
        }

        /// <summary>
        /// Asks the debugger whether to pause before the node at the cursor. A pause needs both a
        /// true answer and a current node id. Exceptions from the debugger are swallowed and count
        /// as no pause.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Don't want to make the debugger fail the whole graph.")]
        private bool CallDebugger()
        {
            if (this.debugger == null)
            {
                return false;
            }

            try
            {
                string id = null;
                if (this.currentRuntimeCursor != null)
                {
                    id = this.currentRuntimeCursor.Value.Key;
                }

                return this.debugger.BeforeExecuting(id) && id != null;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Marks the graph as disabled and tells the debugger.
        /// </summary>
        private void Disable()
        {
            this.IsDisabled = true;
            this.ReportState(LogicGraphState.Disabled);
        }
        
        /// <summary>
        /// Raised after each accepted event is queued, so a host can schedule a DoEvent call.
        /// </summary>
        public event EventHandler EventQueued;

        private void OnEventQueued()
        {
            // Copied to a local first so a handler removed on another thread between the check and
            // the call does not cause a null call.
            var handler = this.EventQueued;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes a new value into every input wired to the given output. This runs while the
        /// source node is still inside Execute or FinalizeExecute.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification =
                "Graphruntime should never throw an exception to the outer scope, " +
                "otherwise the graph processing of the other graphs would stop, " +
                "which is not wanted.")]
        private void UpdateConnected(IValueObject port, object value)
        {
            foreach (var input in this.affectedOutputs[port])
            {
                // Finds the runtime owning the input by reference, so the error is filed under
                // that node's key.
                var kvp = this.nodeRuntimes.FirstOrDefault(runtime => runtime.Value.Inputs.Any(x => input == x));

                var inputToSet = input;
                // Fills in the input's name and type now and inserts "{0}", "{1}", "{2}" as
                // literal text, so RunNodeCodeSafely can format the result again with node key,
                // node name and exception.
                var exceptionMessage = string.Format(
                    CultureInfo.InvariantCulture, LogMessages.ValueSetException, input.Name, input.PortType.Name,
                    "{0}", "{1}", "{2}");
                // disable is false here, so a rejected input value is logged and recorded but does
                // not stop the graph; the remaining inputs are still set.
                this.RunNodeCodeSafely(
                    () => { inputToSet.Value = value; },
                    kvp.Value,
                    kvp.Key,
                    inputToSet.Name,
                    false,
                    LogMessages.InputOutOfRange,
                    exceptionMessage);
            }
        }

        /// <summary>
        /// Runs node code and converts any exception into a logged error at page, node and port. It
        /// records the message under the node key, disables the graph when asked and returns false;
        /// true means the action completed.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "This method encapsulates foreign code.")]
        private bool RunNodeCodeSafely(
            Action action,
            INodeRuntimeInternal node,
            string nodeKey,
            string port,
            bool disable,
            string outOfRangeMessage,
            string exceptionMessage)
        {
            try
            {
                action.Invoke();
            }
            catch (ValueObjectOutOfRangeException outOfRangeException)
            {
                // Uses the inner exception's message when one exists, as it usually carries the
                // concrete range violation.
                var message = string.Format(CultureInfo.CurrentCulture, outOfRangeMessage,
                    outOfRangeException.Name, nodeKey, node.NodeFullName,
                    outOfRangeException.InnerException != null
                        ? outOfRangeException.InnerException.Message
                        : outOfRangeException.Message);
                this.logger.LogError(new Location(this.pageName, nodeKey, outOfRangeException.Name), message);

                // Keyed assignment overwrites the node's earlier error instead of throwing on a
                // duplicate key.
                this.nodeErrors[nodeKey] = message;
                if (disable)
                {
                    this.Disable();
                }

                return false;
            }
            catch (ValueObjectConversionException conversionException)
            {
                // Conversion failures always use the ConversionFailed message, regardless of the
                // message templates passed in.
                var message = string.Format(CultureInfo.CurrentCulture, LogMessages.ConversionFailed, conversionException.Name, nodeKey,
                    node.NodeFullName,
                    conversionException.InnerException != null
                        ? conversionException.InnerException.Message
                        : conversionException.Message);

                this.logger.LogError(new Location(this.pageName, nodeKey, conversionException.Name), message);

                this.nodeErrors[nodeKey] = message;

                if (disable)
                {
                    this.Disable();
                }

                return false;
            }
            catch (Exception ex)
            {
                // The general case formats the whole exception, including its type and stack, into
                // the supplied template.
                var message = string.Format(
                    CultureInfo.CurrentCulture, exceptionMessage, nodeKey, node.NodeFullName, ex);

                this.logger.LogError(new Location(this.pageName, nodeKey, port), message);

                this.nodeErrors[nodeKey] = message;

                if (disable)
                {
                    this.Disable();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a document to the GDS adapter describing a node's inputs, outputs or both; without
        /// an adapter nothing is sent.
        /// </summary>
        private void SendNodeEvent(string id, INodeRuntimeInternal node, bool sendInputs, bool sendOutputs)
        {
            if (this.gdsAdapter == null)
            {
                return;
            }

            // Keeps only the text after the last dot, so a full name "A.B.Counter" is sent as
            // "Counter"; a name without dots is sent whole.
            var dotIndex = node.NodeFullName.LastIndexOf('.');
            var name = dotIndex != -1
                ? node.NodeFullName.Substring(dotIndex + 1)
                : node.NodeFullName;

            var updateDoc = new Dictionary<string, object>
            {
                { "id", id },
                { "name", name }
            };

            var inputsDoc = new Dictionary<string, object>();
            // Only inputs flagged WasSet are included, and only while the node still has changed
            // inputs.
            if (sendInputs && node.HasChangedInputs)
            {
                foreach (var inputPort in node.Inputs)
                {
                    if (inputPort.WasSet)
                    {
                        inputsDoc.Add(inputPort.Name, inputPort.Value);
                    }
                }
            }

            // Empty sections are left out of the document instead of being sent as empty objects.
            if (inputsDoc.Count > 0)
            {
                updateDoc.Add("inputs", inputsDoc);
            }

            var outputsDoc = new Dictionary<string, object>();
            // All outputs are included, including ones not set in this run.
            if (sendOutputs && node.Outputs.Count > 0)
            {
                foreach (var outputPort in node.Outputs)
                {
                    outputsDoc.Add(outputPort.Name, outputPort.Value);
                }
            }

            if (outputsDoc.Count > 0)
            {
                updateDoc.Add("outputs", outputsDoc);
            }

            this.gdsAdapter.SendApplicationEvent(updateDoc);
        }
        /// <summary>
        /// Builds one anonymous snapshot per node in chain order, holding key, input and output
        /// name/value pairs, full type name, last execute time and last error.
        /// </summary>
        public IList<object> GetNodeStates()
        {
            var states = new List<object>();
            foreach (var kvp in this.nodeRuntimes)
            {
                var key = kvp.Key;

                // These are deferred queries, so port values are read when the result is
                // enumerated, not when this method runs.
                var inputs = kvp.Value.Inputs.Select(i => new { k = i.Name, v = i.Value });
                var outputs = kvp.Value.Outputs.Select(o => new { k = o.Name, v = o.Value });
                var type = kvp.Value.NodeFullName;
                // A never-executed node shows "-"; otherwise the round-trip "o" format gives an
                // ISO 8601 timestamp.
                var lastExec = kvp.Value.LastExecuteTime == default(DateTime) ? 
                    "-" : kvp.Value.LastExecuteTime.ToString("o", CultureInfo.CurrentCulture);
                // Nodes without a recorded error get an empty string instead of null.
                var errorMessage = this.nodeErrors.FirstOrDefault(x => x.Key == kvp.Key).Value ?? "";

                states.Add(new { key, inputs, outputs, type, lastExec, errorMessage });
            }

            return states;
        }
    }
}
