namespace LogicModule.Engine.Core
{
    using System;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// Tells that a node set one of its outputs.
    /// </summary>
    internal sealed class OutputChangedEventArgs : EventArgs
    {
        public OutputChangedEventArgs(INodeRuntimeInternal nodeRuntime, IValueObject port, object newValue, bool isInExecute)
        {
            this.NodeRuntime = nodeRuntime;
            this.Port = port;
            this.NewValue = newValue;
            this.IsInExecute = isInExecute;
            // Stamped in UTC when the args are built, that is when the output was set or
            // FinalizeExecute ran, not when a handler later gets to it.
            this.QueueTime = DateTime.UtcNow;
        }

        public INodeRuntimeInternal NodeRuntime { get; private set; }

        public IValueObject Port { get; private set; }

        public object NewValue { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the output was set while the graph executed the node;
        /// otherwise the change is queued as an event of the graph.
        /// </summary>
        public bool IsInExecute { get; private set; }

        public DateTime QueueTime { get; private set; }
    }
}
