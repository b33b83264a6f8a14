namespace LogicModule.Engine.Core.Interfaces
{
    using System.Collections.Generic;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// A node as it runs in a graph.
    /// </summary>
    public interface INodeRuntime
    {
        string NodeFullName { get; }

        /// <summary>
        /// Gets the inputs and parameters of the node.
        /// </summary>
        IList<IValueObject> Inputs { get; }

        IList<IValueObject> Outputs { get; }
    }
}
