/*
 * Runs delayed or timed actions on one background thread while other threads schedule and cancel
 * them. Pending actions live in a sorted list keyed by due time, and that list also serves as the
 * lock for every read and change, including the running total used to enforce the action limit.
 * Add, Remove and Reset change the list and then call Continue on the thread. The thread's loop,
 * RunScheduler, asks GetWaitTimeOrAction for either the next due batch or the time left until it.
 * Due times are kept in UTC, taken from an injectable time source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LogicModule.Engine.Core;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.ObjectModel;

namespace LogicModule.Engine.Device
{
    internal class SchedulerService : MarshalByRefObjectDisposableBase, Core.Proxies.IInternalSchedulerService
    {
        /// <summary>
        /// Upper bound on a single wait, so a far-future entry never yields a longer wait.
        /// </summary>
        private readonly TimeSpan maxWaitTime = TimeSpan.FromDays(1);
        /// <summary>
        /// Each due time maps to all entries that share it, in the order they were added;
        /// SortedList keeps keys ascending so the first key is always the next due time.
        /// </summary>
        private readonly SortedList<DateTime, List<KeyValuePair<SchedulerToken, Action>>> actions;
        private readonly EventThread schedulerThread;
        private readonly ILogger logger;
        private readonly ITimeEmitter timeEmitter;
        private readonly int maxActionsCount;
        /// <summary>
        /// Total entries across all lists, kept in step by Add, Remove, Reset and
        /// GetWaitTimeOrAction.
        /// </summary>
        private int actionCounts;

        /// <summary>
        /// The time source can be swapped for tests; null falls back to the UTC clock. The thread
        /// is given RunScheduler as its work.
        /// </summary>
        internal SchedulerService(ILogger logger, ITimeEmitter timeEmitter, int maxActionsCount)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this.timeEmitter = timeEmitter ?? new TimeEmitter();
            this.logger = logger;
            this.maxActionsCount = maxActionsCount;
            actions = new SortedList<DateTime, List<KeyValuePair<SchedulerToken, Action>>>();
            schedulerThread = new EventThread(logger, RunScheduler, "SchedulerService Loop");
        }

        public SchedulerService(ILogger logger, int maxActionsCount) : this(logger, null, maxActionsCount)
        { }

        public DateTime Now
        {
            // Internal times are UTC; callers see local time.
            get { return timeEmitter.Now.ToLocalTime(); }
        }

        public SchedulerToken InvokeIn(TimeSpan delay, Action action)
        {
            return Add(timeEmitter.Now.Add(delay), action);
        }

        /// <summary>
        /// DateTime.ToUniversalTime treats Local and Unspecified kinds as local, so an unspecified
        /// 14:00 becomes 14:00 local converted to UTC.
        /// </summary>
        public SchedulerToken InvokeAt(DateTime dueTime, Action action)
        {
            return Add(dueTime.ToUniversalTime(), action);
        }

        public bool Remove(SchedulerToken schedulerToken)
        {
            var removedAction = false;
            lock (actions)
            {
                // Empty due times are collected first and removed after the loop, because changing
                // the SortedList while enumerating it throws.
                var actionsToRemove = new List<DateTime>();

                // SortedList has no RemoveIf, so there is just no other way.
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var action in actions)
                {
                    // A token can sit under any due time, so every list is searched; returns true
                    // if at least one entry matched.
                    int removed = action.Value.RemoveAll(x => x.Key.Equals(schedulerToken));
                    actionCounts -= removed;
                    removedAction |= removed > 0;

                    if (action.Value.Count == 0)
                    {
                        actionsToRemove.Add(action.Key);
                    }
                }

                foreach (DateTime actionToRemove in actionsToRemove)
                {
                    actions.Remove(actionToRemove);
                }
            }

            schedulerThread.Continue();
            return removedAction;
        }

        public void Reset()
        {
            lock (actions)
            {
                actions.Clear();
                actionCounts = 0;
            }

            schedulerThread.Continue();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch exception from wait handle to avoid application crash")]
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Pending actions are dropped before the thread is disposed.
                Reset();
                schedulerThread.Dispose();
            }
        }

        private SchedulerToken Add(DateTime dueTime, Action action)
        {
            lock (actions)
            {
                // With maxActionsCount 100 and 100 entries pending, the next call logs and throws;
                // the limit counts entries, not distinct due times.
                if (actionCounts >= maxActionsCount)
                {
                    logger.LogError(null, Resources.TooManyActions);
                    throw new InvalidOperationException();
                }

                if (!actions.ContainsKey(dueTime))
                {
                    actions.Add(dueTime, new List<KeyValuePair<SchedulerToken, Action>>());
                }

                // A new token per entry; Remove matches by Equals, so the caller must keep this
                // instance.
                var token = new SchedulerToken();
                actions[dueTime].Add(new KeyValuePair<SchedulerToken, Action>(token, action));

                actionCounts++;
                LogDebugInfo();
                schedulerThread.Continue();

                return token;
            }
        }

        private void LogDebugInfo()
        {
            if (logger != null && logger.LogLevel == LogLevel.Debug)
            {
                logger.LogDebug(null, Resources.NoOfScheduledEvents, actions.Values.SelectMany(x => x).Count());
                // The last key is the latest due time, since keys sort ascending.
                logger.LogDebug(null, Resources.LastEventExecutionTime, actions.Select(x => x.Key).LastOrDefault());
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch exceptions from logic node actions of third party developers to avoid application crash")]
        private TimeSpan RunScheduler()
        {
            TimeSpan waitTime;

            // Runs batches back to back while entries are already due, so several overdue times
            // are drained before the thread waits again. Actions run outside the lock, so other
            // threads can add or remove entries while they run.
            while ((waitTime = GetWaitTimeOrAction(out Action[] actions)) == TimeSpan.Zero)
            {
                foreach (Action action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (ObjectDisposedException)
                    {
                        logger.LogDebug(null, Resources.ActionDisposed);
                    }
                    catch (ThreadAbortException)
                    {
                        logger.LogDebug(null, Resources.SchedulerServiceThreadStopped);
                        return TimeSpan.Zero;
                    }
                    catch (Exception exception)
                    {
                        // A failing action is logged and the rest of its batch still runs.
                        logger.LogError(null, Resources.SchedulerServiceActionError, exception);
                    }
                }
            }

            return waitTime;
        }

        private TimeSpan GetWaitTimeOrAction(out Action[] nextActions)
        {
            lock (actions)
            {
                if (actions.Count > 0)
                {
                    // First is the earliest due time; its whole list is copied so it can run after
                    // the lock is released.
                    KeyValuePair<DateTime, List<KeyValuePair<SchedulerToken, Action>>> nextAction = actions.First();
                    nextActions = new Action[nextAction.Value.Count];

                    int index = 0;
                    foreach (KeyValuePair<SchedulerToken, Action> action in nextAction.Value)
                    {
                        nextActions[index++] = action.Value;
                    }

                    TimeSpan waitTime = nextAction.Key.Subtract(timeEmitter.Now);
                    if (waitTime > TimeSpan.Zero)
                    {
                        nextActions = null;
                        // An entry 30 hours ahead yields a 24-hour wait, after which the due time
                        // is checked again.
                        if (waitTime > maxWaitTime)
                        {
                            waitTime = maxWaitTime;
                        }
                    }
                    else
                    {
                        waitTime = TimeSpan.Zero;
                        // A due batch leaves the list before it runs, so Remove on its tokens then
                        // finds nothing.
                        this.actions.RemoveAt(0);
                        actionCounts -= nextActions.Length;
                    }

                    return waitTime;
                }
            }

            nextActions = null;
            // With nothing scheduled, a one-hour wait is returned.
            return TimeSpan.FromHours(1);
        }

        private class TimeEmitter : ITimeEmitter
        {
            public DateTime Now
            {
                get { return DateTime.UtcNow; }
            }
        }

        /// <summary>
        /// Keys from InvokeAt are UTC, so Now must also be UTC for due times to compare correctly.
        /// </summary>
        internal interface ITimeEmitter
        {
            DateTime Now { get; }
        }
    }
}
