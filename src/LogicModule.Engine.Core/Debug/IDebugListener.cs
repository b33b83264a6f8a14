namespace LogicModule.Engine.Core.Debug
{
    using System;

    /// <summary>
    /// A debugger that follows the graphs as they run.
    /// </summary>
    public interface IDebugListener
    {
        /// <summary>
        /// Raised when the debugger lets a paused graph go on.
        /// </summary>
        event EventHandler SteppedNext;

        /// <summary>
        /// Called before a node executes, and with <c>null</c> when a graph has finished an event.
        /// </summary>
        /// <param name="nodeId">The id of the node.</param>
        /// <returns><c>true</c> to pause before the node.</returns>
        bool BeforeExecuting(string nodeId);

        /// <summary>
        /// graphId is created fresh for each runtime, so two runtimes of the same page report under
        /// different ids.
        /// </summary>
        void ReportState(string pageId, Guid graphId, LogicGraphState state);
    }
}
