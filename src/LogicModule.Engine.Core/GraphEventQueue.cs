/*
 * Holds output-changed events in arrival order, optionally capped, and can hold back dispatch
 * while some outputs are pending. Outputs registered through AddBlockingOutputs make Dequeue
 * return null until an event for each of them has been added. Such an event goes to the front of
 * the queue, so it is handed out first once the queue unblocks. When a positive cap is exceeded,
 * the front event is removed and returned to the caller of Add.
 */
namespace LogicModule.Engine.Core
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using LogicModule.ObjectModel.TypeSystem;

    internal sealed class GraphEventQueue
    {
        private readonly int maxQueueLength;
        private readonly ISet<IValueObject> blockingOutputs = new HashSet<IValueObject>();
        private readonly LinkedList<OutputChangedEventArgs> eventQueue = new LinkedList<OutputChangedEventArgs>();

        public GraphEventQueue(int maxQueueLength)
        {
            this.maxQueueLength = maxQueueLength;
        }

        public int Count
        {
            get { return eventQueue.Count; }
        }

        public bool IsBlocked
        {
            get { return blockingOutputs.Any(); }
        }

        public OutputChangedEventArgs Add(OutputChangedEventArgs eventArgs)
        {
            // A successful Remove both lifts that output's block and marks the event for the front
            // of the queue.
            if (blockingOutputs != null && blockingOutputs.Remove(eventArgs.Port))
            {
                this.eventQueue.AddFirst(eventArgs);
            }
            else
            {
                this.eventQueue.AddLast(eventArgs);
            }

            OutputChangedEventArgs droppedEvent = null;
            // A cap of zero or less means no limit. With a cap of 2, adding a third event removes
            // the front event and returns it.
            if (this.maxQueueLength > 0 && this.eventQueue.Count > this.maxQueueLength)
            {
                droppedEvent = this.RemoveFirst();
            }

            return droppedEvent;
        }

        public OutputChangedEventArgs Dequeue()
        {
            // RemoveFirst reads First.Value without checking for an empty list, so callers must
            // check Count before dequeuing from an unblocked queue.
            return this.IsBlocked ? null : this.RemoveFirst();
        }

        public void AddBlockingOutputs(IEnumerable<IValueObject> undefinedOutputs)
        {
            // The set ignores outputs that are already registered, so one matching event clears a
            // block no matter how often that output was added.
            foreach (var output in undefinedOutputs)
            {
                this.blockingOutputs.Add(output);
            }
        }

        private OutputChangedEventArgs RemoveFirst()
        {
            var result = eventQueue.First.Value;
            eventQueue.RemoveFirst();
            return result;
        }
    }
}
