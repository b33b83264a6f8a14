/*
 * Keeps a list of registered value objects for each datapoint address. The GDS adapter is
 * subscribed for an address only when its first value object arrives, and unsubscribed once the
 * last one leaves or the proxy is disposed. Every incoming change is converted separately for each
 * value object by GdsValueMapper. Reads block up to the timeout, while writes are only started.
 * One lock on the registration dictionary guards all bookkeeping, and adapter calls and value
 * assignments run outside it.
 */
namespace LogicModule.Engine.Core.Proxies
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// The datapoints of one node. Value objects registered for a datapoint get its value and each change of it,
    /// converted by the <see cref="GdsValueMapper"/>.
    /// </summary>
    public class DataPointDomainProxy : MarshalByRefObjectDisposableBase, IDataPointService
    {
        private readonly IGdsAdapter gdsAdapter;
        private readonly int timeout;
        private readonly Dictionary<string, List<IValueObject>> registrations = new Dictionary<string, List<IValueObject>>();
        /// <summary>
        /// Stored once, so the same delegate instance is passed to every RegisterCallback and
        /// UnregisterCallback call.
        /// </summary>
        private readonly Action<string, object> callback;

        public DataPointDomainProxy(IGdsAdapter gdsAdapter, int timeout)
        {
            if (gdsAdapter == null)
            {
                throw new ArgumentNullException("gdsAdapter");
            }

            this.gdsAdapter = gdsAdapter;
            this.timeout = timeout;
            this.callback = this.OnValueChanged;
        }

        public void RegisterEvent(string address, IValueObject valueObject)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (valueObject == null)
            {
                throw new ArgumentNullException("valueObject");
            }

            bool first;
            lock (this.registrations)
            {
                List<IValueObject> valueObjects;
                // first is true only when the address has no list yet, and it decides below
                // whether the adapter is subscribed.
                first = !this.registrations.TryGetValue(address, out valueObjects);
                if (first)
                {
                    valueObjects = new List<IValueObject>();
                    this.registrations.Add(address, valueObjects);
                }

                valueObjects.Add(valueObject);
            }

            // The subscription is made outside the lock; a later registration for the same address
            // only joins the existing list.
            if (first)
            {
                this.gdsAdapter.RegisterCallback(address, this.callback);
            }

            // Seeds the value object with the current value at once. This blocking read throws
            // TimeoutException after the timeout, and by then the registration has already been
            // kept.
            valueObject.Value = this.GetValue(address, valueObject.PortType);
        }

        public void UnregisterEvent(IValueObject valueObject)
        {
            string[] unused;
            lock (this.registrations)
            {
                // A value object registered under several addresses is removed from each of them;
                // one that was never registered changes nothing.
                foreach (var valueObjects in this.registrations.Values)
                {
                    valueObjects.Remove(valueObject);
                }

                // ToArray is needed because entries cannot be removed while Where is still
                // enumerating the dictionary. The emptied addresses are then unsubscribed outside
                // the lock.
                unused = this.registrations.Where(pair => pair.Value.Count == 0).Select(pair => pair.Key).ToArray();
                foreach (var address in unused)
                {
                    this.registrations.Remove(address);
                }
            }

            foreach (var address in unused)
            {
                this.gdsAdapter.UnregisterCallback(address, this.callback);
            }
        }

        public object GetValue(string address, IPortType portType)
        {
            var task = this.gdsAdapter.GetValueAsync(address);
            // Task.Wait(int) counts milliseconds, and a timeout of -1 waits forever.
            if (!task.Wait(this.timeout))
            {
                throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, LogMessages.GdsTimeout, address));
            }

            return GdsValueMapper.ConvertFromGds(portType, task.Result);
        }

        public void SetValue(string address, IValueObject valueObject)
        {
            // The write is started, and the call returns without waiting for it.
            this.gdsAdapter.SetValueAsync(address, GdsValueMapper.ConvertToGds(valueObject));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                string[] addresses;
                lock (this.registrations)
                {
                    // The keys are copied and the dictionary cleared under the lock; each address
                    // is then unsubscribed once.
                    addresses = this.registrations.Keys.ToArray();
                    this.registrations.Clear();
                }

                foreach (var address in addresses)
                {
                    this.gdsAdapter.UnregisterCallback(address, this.callback);
                }
            }

            base.Dispose(disposing);
        }

        private void OnValueChanged(string address, object value)
        {
            IValueObject[] valueObjects;
            lock (this.registrations)
            {
                List<IValueObject> registered;
                // A change arriving for an address that has meanwhile been unregistered is
                // ignored.
                if (!this.registrations.TryGetValue(address, out registered))
                {
                    return;
                }

                // The copy lets the setters run outside the lock, so a setter that registers or
                // unregisters does not alter the list being iterated.
                valueObjects = registered.ToArray();
            }

            foreach (var valueObject in valueObjects)
            {
                valueObject.Value = GdsValueMapper.ConvertFromGds(valueObject, value);
            }
        }
    }
}
