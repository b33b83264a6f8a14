/*
 * Wraps each action a node schedules in a ScheduledAction and hands its Invoke to the engine's
 * scheduler. The action is kept by the returned token until it fires, is removed, or the proxy is
 * disposed. Forget is the only place where an entry leaves the dictionary and its ScheduledAction
 * is disposed, and firing, Remove and Dispose all go through it. Dispose removes every pending
 * token from the engine's scheduler, so no scheduled action of a departed node runs afterwards.
 */
namespace LogicModule.Engine.Core.Proxies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LogicModule.ObjectModel;

    /// <summary>
    /// The scheduler of one node. Scheduled actions reach the engine's scheduler as callbacks into the node's
    /// AppDomain; what is still scheduled when the node goes is removed.
    /// </summary>
    public class SchedulerDomainProxy : MarshalByRefObjectDisposableBase, ISchedulerService
    {
        private readonly IInternalSchedulerService schedulerService;
        /// <summary>
        /// Holds only actions that have not yet fired or been removed; its lock also guards each
        /// ScheduledAction's Token.
        /// </summary>
        private readonly Dictionary<SchedulerToken, ScheduledAction> scheduled = new Dictionary<SchedulerToken, ScheduledAction>();

        public SchedulerDomainProxy(IInternalSchedulerService schedulerService)
        {
            if (schedulerService == null)
            {
                throw new ArgumentNullException("schedulerService");
            }

            this.schedulerService = schedulerService;
        }

        public DateTime Now
        {
            get { return this.schedulerService.Now; }
        }

        public SchedulerToken InvokeIn(TimeSpan delay, Action action)
        {
            return this.Schedule(action, callback => this.schedulerService.InvokeIn(delay, callback));
        }

        public SchedulerToken InvokeAt(DateTime dueTime, Action action)
        {
            return this.Schedule(action, callback => this.schedulerService.InvokeAt(dueTime, callback));
        }

        public bool Remove(SchedulerToken schedulerToken)
        {
            // Forget does nothing for a token this proxy does not hold, yet the engine's result is
            // returned either way.
            this.Forget(schedulerToken);
            return this.schedulerService.Remove(schedulerToken);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SchedulerToken[] tokens;
                lock (this.scheduled)
                {
                    // The keys are copied because Remove changes the dictionary, and Remove runs
                    // outside the lock because it calls the engine.
                    tokens = this.scheduled.Keys.ToArray();
                }

                foreach (var token in tokens)
                {
                    this.Remove(token);
                }
            }

            base.Dispose(disposing);
        }

        private SchedulerToken Schedule(Action action, Func<Action, SchedulerToken> invoke)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            var scheduledAction = new ScheduledAction(this, action);
            lock (this.scheduled)
            {
                // invoke runs inside the lock so that an Invoke fired at once must wait on that
                // lock until the token is set. Otherwise it could read the token before it is
                // assigned, and the entry would never be forgotten.
                scheduledAction.Token = invoke(scheduledAction.Invoke);
                // Dictionary.Add throws if the engine hands back a token that is already stored.
                this.scheduled.Add(scheduledAction.Token, scheduledAction);
            }

            return scheduledAction.Token;
        }

        private void Forget(SchedulerToken token)
        {
            ScheduledAction scheduledAction;
            lock (this.scheduled)
            {
                if (!this.scheduled.TryGetValue(token, out scheduledAction))
                {
                    return;
                }

                this.scheduled.Remove(token);
            }

            // The ScheduledAction is disposed outside the lock.
            scheduledAction.Dispose();
        }

        /// <summary>
        /// An action the engine's scheduler calls back in the node's AppDomain.
        /// </summary>
        private sealed class ScheduledAction : MarshalByRefObjectDisposableBase
        {
            private readonly SchedulerDomainProxy proxy;
            private readonly Action action;

            public ScheduledAction(SchedulerDomainProxy proxy, Action action)
            {
                this.proxy = proxy;
                this.action = action;
            }

            public SchedulerToken Token { get; set; }

            public void Invoke()
            {
                SchedulerToken token;
                lock (this.proxy.scheduled)
                {
                    // The scheduler may call back before Schedule has stored the token.
                    token = this.Token;
                }

                // The entry is dropped before the action runs, so the action may schedule again,
                // and a later Remove of this token has nothing left to forget.
                this.proxy.Forget(token);
                // An exception from the action goes to the engine's scheduler, and the entry is
                // already gone by then.
                this.action();
            }
        }
    }
}
