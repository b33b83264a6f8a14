/*
 * Runs a supplied work callback over and over on its own background thread, waiting between runs
 * for the interval the callback returns. The constructor starts the thread at once. Continue wakes
 * the worker early through the shared auto-reset event. Stop clears the running flag and signals
 * that same event so the loop can exit. Dispose stops the thread and releases the event, logging
 * any failure instead of rethrowing it.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using LogicModule.Engine.Core.Interfaces;

    public class EventThread : IDisposable
    {
        private readonly ILogger logger;
        private readonly Func<TimeSpan> workAction;
        private readonly string name;

        private Thread thread;
        /// <summary>
        /// Marked volatile so the worker loop reads the value written by Stop on another thread
        /// rather than a stale cached copy.
        /// </summary>
        private volatile bool isRunning;

        public EventThread(ILogger logger, Func<TimeSpan> workAction, string name)
        {
            if (workAction == null)
            {
                throw new ArgumentNullException("workAction");
            }

            this.logger = logger;
            this.workAction = workAction;
            this.name = name;

            // The event must exist before Start, because Run waits on it right after the first
            // callback.
            WaitHandle = new AutoResetEvent(false);

            this.Start();
        }

        public AutoResetEvent WaitHandle { get; private set; }

        public void Start()
        {
            // Calling Start again stops the current worker first, so each instance has one worker
            // thread at a time.
            if (this.thread != null)
            {
                this.Stop();
            }

            this.isRunning = true;
            // The culture is copied from the creating thread so the callback formats and parses
            // values the same way the caller does.
            this.thread = new Thread(this.Run)
            {
                IsBackground = true,
                Name = this.name,
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture,
            };

            thread.Start();
        }

        public void Continue()
        {
            // An auto-reset event releases one wait and then resets, so several Continue calls
            // made before the worker waits give it only one early wake-up.
            WaitHandle.Set();
        }

        public void Stop()
        {
            this.isRunning = false;
            // Signalling after clearing the flag makes a worker blocked in WaitOne return at once,
            // see the flag as false and leave the loop.
            this.WaitHandle.Set();
            // The worker gets 100 ms to finish its current callback; if it has not ended by then,
            // it is aborted.
            if (this.thread != null && !this.thread.Join(100))
            {
                this.thread.Abort();
            }

            this.thread = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch exception from wait handle to avoid application crash")]
        protected virtual void Dispose(bool disposing)
        {
            // When called with false, nothing is released; only the Dispose() path stops the
            // thread and closes the event.
            if (!disposing)
            {
                return;
            }

            try
            {
                Stop();
                WaitHandle.Dispose();
            }
            catch (Exception ex)
            {
                logger.LogWarning(null, LogMessages.EventThreadDisposeError, ex);
            }
        }

        private void Run()
        {
            while (isRunning)
            {
                // The returned span sets the pause before the next run. For example, 500 ms waits
                // up to half a second unless Continue or Stop signals first. A zero span makes the
                // loop run again immediately.
                TimeSpan slotSize = this.workAction.Invoke();
                this.WaitHandle.WaitOne(slotSize);
            }
        }
    }
}
