/*
 * Wraps one node runtime and forwards reads of its name, inputs and outputs to it each time,
 * caching nothing, so that callers hold the proxy instead of the runtime itself.
 */
namespace LogicModule.Engine.Core
{
    using System.Collections.Generic;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// Shows a node runtime to callers outside its graph, also in other AppDomains.
    /// </summary>
    internal sealed class NodeRuntimeProxy : MarshalByRefObjectDisposableBase, INodeRuntime
    {
        private readonly INodeRuntime nodeRuntime;

        public NodeRuntimeProxy(INodeRuntime nodeRuntime)
        {
            this.nodeRuntime = nodeRuntime;
        }

        public string NodeFullName
        {
            get { return this.nodeRuntime.NodeFullName; }
        }

        /// <summary>
        /// Returns whatever list the runtime's Inputs gives; the proxy makes no copy of its own.
        /// </summary>
        public IList<IValueObject> Inputs
        {
            get { return this.nodeRuntime.Inputs; }
        }

        public IList<IValueObject> Outputs
        {
            get { return this.nodeRuntime.Outputs; }
        }
    }
}
