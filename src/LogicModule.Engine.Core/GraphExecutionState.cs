namespace LogicModule.Engine.Core
{
    using System;

    /// <summary>
    /// What the graphs did in one processing step.
    /// </summary>
    [Flags]
    public enum GraphExecutionState
    {
        Idle = 0,
        /// <summary>
        /// A step ran, or was refused because another step was still running.
        /// </summary>
        Busy = 1,
        Paused = 2
    }
}
