/*
 * Wraps one logic node for a graph runtime. Initialize splits the ports the reflection data finds
 * into inputs (every port that is not an output, so parameters too) and outputs, and subscribes to
 * each output's ValueSet. Each output set is raised again as OutputChanged, marked with whether it
 * happened inside Execute. Execute clears the WasSet flag of every input afterwards, so
 * HasChangedInputs reports only inputs set since the last run. Initialize must run before the
 * other members, which read Node, Inputs and Outputs.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// Wraps one node: its inputs and parameters and its outputs as <see cref="NodeReflectionData"/> finds them.
    /// </summary>
    internal sealed class NodeRuntime : MarshalByRefObjectDisposableBase, INodeRuntimeInternal
    {
        private readonly INodeContext context;
        /// <summary>
        /// True only while Node.Execute runs; OnOutputSet copies it into the event args.
        /// </summary>
        private bool inExecute;

        public NodeRuntime(INodeContext context)
        {
            this.context = context;
        }

        public event EventHandler<OutputChangedEventArgs> OutputChanged;

        public ILogicNode Node { get; private set; }

        public string NodeFullName
        {
            get { return this.Node.GetType().FullName; }
        }

        public IList<IValueObject> Inputs { get; private set; }

        public IList<IValueObject> Outputs { get; private set; }

        public bool HasChangedInputs
        {
            get { return this.Inputs.Any(input => input.WasSet); }
        }

        public DateTime LastExecuteTime { get; private set; }

        public void Initialize(ILogicNode node, NodeReflectionData reflectionData)
        {
            this.Node = node;
            var ports = reflectionData.GetPorts(node);
            // Ports Input, Parameter, Output give two inputs and one output, in port order.
            this.Inputs = ports.Where(port => port.Item1.InputOrOutput != PortType.Output).Select(port => port.Item2).ToArray();
            this.Outputs = ports.Where(port => port.Item1.InputOrOutput == PortType.Output).Select(port => port.Item2).ToArray();
            foreach (var output in this.Outputs)
            {
                output.ValueSet += this.OnOutputSet;
            }
        }

        public void StartUp()
        {
            this.Node.Startup();
        }

        public void Execute()
        {
            this.inExecute = true;
            try
            {
                this.Node.Execute();
            }
            finally
            {
                // In finally, so the flag and WasSet are reset even when the node throws; the
                // exception still propagates.
                this.inExecute = false;
                foreach (var input in this.Inputs)
                {
                    input.WasSet = false;
                }
            }
        }

        public void FinalizeExecute(IValueObject port, object newValue)
        {
            // The true marks the change as made inside Execute, though the node is not executing
            // now.
            this.OnOutputChanged(new OutputChangedEventArgs(this, port, newValue, true));
        }

        public void UpdateLastExecuteTime()
        {
            // UTC, so the time does not shift with the local clock's zone.
            this.LastExecuteTime = DateTime.UtcNow;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Null when Initialize never ran.
                if (this.Outputs != null)
                {
                    foreach (var output in this.Outputs)
                    {
                        output.ValueSet -= this.OnOutputSet;
                    }
                }

                var disposableNode = this.Node as IDisposable;
                if (disposableNode != null)
                {
                    disposableNode.Dispose();
                }

                var disposableContext = this.context as IDisposable;
                if (disposableContext != null)
                {
                    disposableContext.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void OnOutputSet(object sender, ValueChangedEventArgs args)
        {
            // A set from a start-up or timer path reports false here, because inExecute is false.
            this.OnOutputChanged(new OutputChangedEventArgs(this, (IValueObject)sender, args.NewValue, this.inExecute));
        }

        private void OnOutputChanged(OutputChangedEventArgs args)
        {
            var handler = this.OutputChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
