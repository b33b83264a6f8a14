/*
 * Holds the composite format strings for log entries and exception texts, filled by index with
 * string.Format.
 */
namespace LogicModule.Engine.Core
{
    /// <summary>
    /// The texts the engine logs and throws.
    /// </summary>
    internal static class LogMessages
    {
        /// <summary>
        /// {0} is the port, {1} the reason the value could not be applied.
        /// </summary>
        public const string ApplyConfigurationError = "The configuration value of port {0} could not be applied: {1}";
        public const string ConstructorLoadingError = "The node type {0} has no public constructor that takes an INodeContext.";
        public const string ConversionFailed = "The value of port {0} of node {1} ({2}) could not be converted: {3}";
        /// <summary>
        /// Arguments go by index, not by their order in the sentence: {0} page, {1} node, {2} port,
        /// {3} value.
        /// </summary>
        public const string DroppedEvent = "The event queue of page {0} is full: the oldest event, value {3} of port {2} of node {1}, was dropped.";
        public const string EventQueueCount = "Events in the queue: {0}";
        public const string EventThreadDisposeError = "The event thread could not be disposed: {0}";
        public const string EventThreadNotStarted = "The event thread did not start in time.";
        public const string ExecutingNode = "Executing node {0}.";
        public const string FailingConstructorError = "The constructor of the node failed: {0}";
        public const string GdsTimeout = "The GDS did not answer in time for {0}.";
        public const string GraphExecutionTime = "The graph executed in {0}.";
        public const string GraphWillBeBlocked = "The output is set but undefined: the graph waits until it is set again.";
        public const string InputOutOfRange = "The value for input {0} of node {1} ({2}) is out of range: {3}";
        /// <summary>
        /// Same text as UnknownNodeCreationException; both take node, page and reason.
        /// </summary>
        public const string NodeCreationException = "Node {0} of page {1} could not be created: {2}";
        public const string NodeNotInGraph = "The node is not part of a graph.";
        public const string NodePackageLoaderException = "The node package of node type {0}, version {1}, could not be loaded: {2}";
        public const string NodeTypeArgumentIsNull = "The node type name is empty.";
        /// <summary>
        /// Has no placeholders; whatever follows the colon must be appended by the caller.
        /// </summary>
        public const string NotApplicableMembersError = "The configuration names ports the node does not have:";
        public const string OutputOutOfRange = "Output {0} of node {1} ({2}) was set out of range: {3}";
        public const string OutputOutOfRangeAtStartup = "Output {0} of node {1} ({2}) was set out of range at start-up: {3}";
        public const string QueuedTimeOfEvent = "The event waited {0} in the queue.";
        /// <summary>
        /// NodeContextFactory.CreateService fills {0} with the requested service type, using the
        /// invariant culture.
        /// </summary>
        public const string ServiceNotRegistered = "No service of type {0} is registered for nodes.";
        /// <summary>
        /// RegisterServiceCreator passes the implementation type as {0} and the service type as
        /// {1}.
        /// </summary>
        public const string ServiceTypeMismatch = "{0} does not implement the node service {1}.";
        /// <summary>
        /// Two-part text: {0} before the colon, {1} after it.
        /// </summary>
        public const string StateMessage = "{0}: {1}";
        public const string TypeCantBeConvertedFromGds = "Values of type {0} cannot be converted from the GDS.";
        /// <summary>
        /// {1} (port) appears before {0} (type) in the sentence, but the type is still the first
        /// argument.
        /// </summary>
        public const string TypeCantBeConvertedToGds = "The value of port {1} of type {0} cannot be converted for the GDS.";
        public const string UnknownNodeCreationException = "Node {0} of page {1} could not be created: {2}";
        /// <summary>
        /// This and the next two share {0} node, {1} a second node detail, {2} the reason; only the
        /// phase named differs.
        /// </summary>
        public const string UnknownNodeExceptionAtExecute = "Node {0} ({1}) failed while executing: {2}";
        public const string UnknownNodeExceptionAtFinalizingExecute = "Node {0} ({1}) failed while passing on an output: {2}";
        public const string UnknownNodeExceptionAtStartup = "Node {0} ({1}) failed at start-up: {2}";
        /// <summary>
        /// Five arguments: input and its detail, node and its detail, then the reason.
        /// </summary>
        public const string ValueSetException = "Input {0} ({1}) of node {2} ({3}) could not be set: {4}";
    }
}
