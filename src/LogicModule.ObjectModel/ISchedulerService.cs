using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A service for using a timer for scheduled invocations.
    /// </summary>
    /// <example>This sample shows how to use the <see cref="ISchedulerService"/> in a logic node.
    /// <code>
    /// public partial class MyLogicNode : BaseNode {
    ///   private ISchedulerService SchedulerService { get; set; }
    ///
    ///   protected override void Startup() {
    ///     SchedulerService = Context.GetService&lt;ISchedulerService&gt;();
    ///     
    ///     // Execute the method Callback in 2 seconds.
    ///     SchedulerService.InvokeIn(new TimeSpan(TimeSpan.TicksPerSecond*2), Callback);
    ///
    ///     // Execute the method Callback1 ten seconds after the current time.
    ///     SchedulerService.InvokeAt(SchedulerService.Now.AddSeconds(10), Callback1);
    ///
    ///     // Execute the anonymous method ten seconds after the current time.
    ///     SchedulerService.InvokeAt(SchedulerService.Now.AddSeconds(10), () => { Log.Information("Just did"); });
    ///   }
    ///   
    ///   // Call the Execute method of our base class
    ///   protected override void Execute() {
    ///     Log.Debug("Execute did");
    ///   }
    ///   
    ///   private void Callback() {
    ///     // Call the Execute method of our base class
    ///     Execute();
    ///   }
    ///   
    ///   private void Callback1() {
    ///     Log.Information("Just did");
    ///   }
    /// }
    /// </code>
    /// </example>
    public interface ISchedulerService : INodeContextService
    {
        /// <summary>
        /// Gets the current time according to this device.
        /// </summary>
        DateTime Now { get; }

        /// <summary>
        /// Schedules the specified action to take place after the given delay.
        /// </summary>
        /// <param name="delay">The timespan to wait before invoking the action.</param>
        /// <param name="action">The action to take place.</param>
        /// <returns>An object you could use when removing the scheduled task.</returns>
        SchedulerToken InvokeIn(TimeSpan delay, Action action);

        /// <summary>
        /// Schedules the specified action to take place at a given moment.
        /// </summary>
        /// <param name="dueTime">The due time.</param>
        /// <param name="action">The action to take place.</param>
        /// <returns>An object you could use when removing the scheduled task.</returns>
        SchedulerToken InvokeAt(DateTime dueTime, Action action);

        /// <summary>
        /// Unschedules the specified operation.
        /// </summary>
        /// <param name="schedulerToken">The token returned by the invoke.</param>
        /// <returns>True if found and removed, false otherwise.</returns>
        bool Remove(SchedulerToken schedulerToken);
    }
}
