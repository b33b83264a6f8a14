namespace LogicModule.Engine.Core
{
    using System;
    using System.Runtime.Remoting;

    /// <summary>
    /// A disposable object that may be called from other AppDomains. It stays reachable from them until it is disposed.
    /// </summary>
    public abstract class MarshalByRefObjectDisposableBase : MarshalByRefObject, IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Gives the object an unlimited lifetime, so that it is not disconnected while other AppDomains are idle.
        /// </summary>
        /// <returns>Always <c>null</c>.</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // The flag is set before the virtual Dispose runs, so a nested or repeated Dispose
            // call returns at once and the object is never disconnected twice.
            this.disposed = true;
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // With an unlimited lifetime, only this disconnect ends remote access. After it,
                // calls from proxies in other AppDomains fail.
                RemotingServices.Disconnect(this);
            }
        }
    }
}
