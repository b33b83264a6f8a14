namespace LogicModule.Engine.Core.Interfaces
{
    using System;
    using LogicModule.ObjectModel;

    /// <summary>
    /// Creates the context of each node, which hands out the services registered with the factory.
    /// </summary>
    public interface INodeContextFactory : IDisposable
    {
        /// <summary>
        /// Creates a node context.
        /// </summary>
        /// <param name="getNodeId">Finds the id of a node in the graphs; services that keep values per node use it.</param>
        /// <returns>The context for one node.</returns>
        INodeContext CreateNodeContext(Func<ILogicNode, string> getNodeId);
    }
}
