/*
 * Puts a GDS adapter that is a MarshalByRefObject behind a serializable bridge whose Remote object
 * is created on the adapter's side. Callback registration and application events pass straight
 * through to the adapter. Each task-returning call runs a blocking Remote method inside Task.Run
 * on the caller's side, and Remote waits on the adapter's own task where that task was made. A
 * fault reaches the caller's task as the innermost exception rather than as an AggregateException.
 */
namespace LogicModule.Engine.Core.Proxies
{
    using System;
    using System.Threading.Tasks;
    using LogicModule.Engine.Core.Interfaces;

    /// <summary>
    /// Carries a GDS adapter into another AppDomain. Tasks cannot cross AppDomains, so the adapter's tasks are
    /// awaited in its own AppDomain and only their results cross; the tasks are made again on this side.
    /// </summary>
    [Serializable]
    internal sealed class GdsAdapterDomainBridge : IGdsAdapter, IGdsAdapterPersistence
    {
        private readonly Remote remote;

        private GdsAdapterDomainBridge(IGdsAdapter gdsAdapter)
        {
            this.remote = new Remote(gdsAdapter);
        }

        /// <summary>
        /// Puts a GDS adapter of this AppDomain behind a bridge; other arguments are returned as they are.
        /// </summary>
        public static object ForOtherDomain(object argument)
        {
            var gdsAdapter = argument as IGdsAdapter;
            // Only an adapter that is a MarshalByRefObject gets a bridge. Any other adapter, and
            // any argument that is not an adapter at all, is returned unchanged.
            return gdsAdapter is MarshalByRefObject ? new GdsAdapterDomainBridge(gdsAdapter) : argument;
        }

        public void RegisterCallback(string address, Action<string, object> callback)
        {
            this.remote.GdsAdapter.RegisterCallback(address, callback);
        }

        public void UnregisterCallback(string address, Action<string, object> callback)
        {
            this.remote.GdsAdapter.UnregisterCallback(address, callback);
        }

        public Task<object> GetValueAsync(string address)
        {
            // Task.Run keeps the caller from blocking on the remote call; the returned task
            // completes once Remote has waited for the adapter's task.
            return Task.Run(() => this.remote.GetValue(address));
        }

        public Task SetValueAsync(string address, object value)
        {
            return Task.Run(() => this.remote.SetValue(address, value));
        }

        public void SendApplicationEvent(object message)
        {
            this.remote.GdsAdapter.SendApplicationEvent(message);
        }

        public Task SetAppValueAsync(string key, string value)
        {
            return Task.Run(() => this.remote.SetAppValue(key, value));
        }

        public Task<string> GetAppValueAsync(string key)
        {
            return Task.Run(() => this.remote.GetAppValue(key));
        }

        public Task DeleteAppValueAsync(string key)
        {
            return Task.Run(() => this.remote.DeleteAppValue(key));
        }

        /// <summary>
        /// Lives in the adapter's AppDomain and waits for its tasks there.
        /// </summary>
        private sealed class Remote : MarshalByRefObjectDisposableBase
        {
            public Remote(IGdsAdapter gdsAdapter)
            {
                this.GdsAdapter = gdsAdapter;
            }

            public IGdsAdapter GdsAdapter { get; private set; }

            public object GetValue(string address)
            {
                return Result(this.GdsAdapter.GetValueAsync(address));
            }

            public void SetValue(string address, object value)
            {
                Wait(this.GdsAdapter.SetValueAsync(address, value));
            }

            public string GetAppValue(string key)
            {
                // The bridge always claims IGdsAdapterPersistence, so this cast throws
                // InvalidCastException when the wrapped adapter does not implement it.
                return Result(((IGdsAdapterPersistence)this.GdsAdapter).GetAppValueAsync(key));
            }

            public void SetAppValue(string key, string value)
            {
                Wait(((IGdsAdapterPersistence)this.GdsAdapter).SetAppValueAsync(key, value));
            }

            public void DeleteAppValue(string key)
            {
                Wait(((IGdsAdapterPersistence)this.GdsAdapter).DeleteAppValueAsync(key));
            }

            private static T Result<T>(Task<T> task)
            {
                Wait(task);
                return task.Result;
            }

            private static void Wait(Task task)
            {
                try
                {
                    // task.Wait wraps any fault in AggregateException. Rethrowing GetBaseException
                    // passes on the innermost exception, and that exception then faults the
                    // caller's Task.Run task.
                    task.Wait();
                }
                catch (AggregateException e)
                {
                    throw e.GetBaseException();
                }
            }
        }
    }
}
