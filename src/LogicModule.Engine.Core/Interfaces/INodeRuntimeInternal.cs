namespace LogicModule.Engine.Core.Interfaces
{
    using System;
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// What a graph runtime does with its node runtimes.
    /// </summary>
    internal interface INodeRuntimeInternal : INodeRuntime, IDisposable
    {
        /// <summary>
        /// Raised when the node sets an output; the event args tell whether it happened inside <see cref="Execute"/>.
        /// </summary>
        event EventHandler<OutputChangedEventArgs> OutputChanged;

        /// <summary>
        /// The same node object that node contexts hand to getNodeId to look up the node's id.
        /// </summary>
        ILogicNode Node { get; }

        bool HasChangedInputs { get; }

        DateTime LastExecuteTime { get; }

        void StartUp();

        void Execute();

        /// <summary>
        /// Passes on a queued change of an output as if it happened inside <see cref="Execute"/>.
        /// </summary>
        void FinalizeExecute(IValueObject port, object newValue);

        void UpdateLastExecuteTime();
    }
}
