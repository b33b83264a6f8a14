namespace LogicModule.Engine.Core.Interfaces
{
    /// <summary>
    /// Internal, so only the engine assembly sees the graph's current node.
    /// </summary>
    internal interface IGraphRuntime
    {
        /// <summary>
        /// Gets the node runtime the graph is at while it processes an event.
        /// </summary>
        INodeRuntime CurrentNodeRuntime { get; }
    }
}
