namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.Engine.Core.Proxies;
    using LogicModule.ObjectModel;

    /// <summary>
    /// Creates node contexts that hand out the registered services. It carries the types and arguments of the
    /// services, not instances, so that each AppDomain creates the services of its own nodes.
    /// </summary>
    [Serializable]
    public class NodeContextFactory : INodeContextFactory, ISerializable
    {
        private readonly Dictionary<Type, Tuple<Type, object[]>> creators;

        public NodeContextFactory()
        {
            this.creators = new Dictionary<Type, Tuple<Type, object[]>>();
        }

        protected NodeContextFactory(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The argument arrays are the ones GetObjectData wrote, so a GDS adapter arrives
            // wrapped in its bridge.
            this.creators = (Dictionary<Type, Tuple<Type, object[]>>)info.GetValue("creators", typeof(Dictionary<Type, Tuple<Type, object[]>>));
        }

        /// <summary>
        /// Registers the type that implements a service.
        /// </summary>
        /// <param name="serviceType">The service interface nodes ask for.</param>
        /// <param name="implementationType">The type created for each node that asks.</param>
        public void RegisterServiceCreator(Type serviceType, Type implementationType)
        {
            this.RegisterServiceCreator(serviceType, implementationType, new object[0]);
        }

        /// <summary>
        /// Registers the type that implements a service, with the arguments of its constructor.
        /// </summary>
        /// <param name="serviceType">The service interface nodes ask for.</param>
        /// <param name="implementationType">The type created for each node that asks.</param>
        /// <param name="arguments">The constructor arguments; the factory disposes the disposable ones.</param>
        public void RegisterServiceCreator(Type serviceType, Type implementationType, object[] arguments)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            if (implementationType == null)
            {
                throw new ArgumentNullException("implementationType");
            }

            // Both checks are needed so that the cast to T in NodeContext.GetService always
            // succeeds for a registered type.
            if (!typeof(INodeContextService).IsAssignableFrom(serviceType) || !serviceType.IsAssignableFrom(implementationType))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LogMessages.ServiceTypeMismatch, implementationType, serviceType), "implementationType");
            }

            // Registering the same service type again replaces the earlier entry. A null array
            // becomes empty, which makes Activator select the parameterless constructor.
            this.creators[serviceType] = Tuple.Create(implementationType, arguments ?? new object[0]);
        }

        public INodeContext CreateNodeContext(Func<ILogicNode, string> getNodeId)
        {
            // Each context caches its own services, so services are never shared between nodes.
            return new NodeContext(this, getNodeId);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Writes the registrations for another AppDomain. A GDS adapter goes there behind a bridge, because the
        /// tasks it returns cannot cross.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // A new dictionary with new tuples is built, so the registrations in this domain keep
            // their original arguments. Only the serialized copy goes through ForOtherDomain.
            var crossing = this.creators.ToDictionary(
                pair => pair.Key,
                pair => Tuple.Create(pair.Value.Item1, pair.Value.Item2.Select(GdsAdapterDomainBridge.ForOtherDomain).ToArray()));
            info.AddValue("creators", crossing);
        }

        internal object CreateService(Type serviceType)
        {
            Tuple<Type, object[]> creator;
            if (!this.creators.TryGetValue(serviceType, out creator))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LogMessages.ServiceNotRegistered, serviceType), "serviceType");
            }

            // Activator picks the constructor that matches the argument types. Each call returns a
            // new instance that shares the same argument objects.
            return Activator.CreateInstance(creator.Item1, creator.Item2);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Distinct disposes an argument shared by several registrations only once. No
                // disposed flag is kept: a second call finds the dictionary empty and does
                // nothing.
                foreach (var argument in this.creators.Values.SelectMany(creator => creator.Item2).OfType<IDisposable>().Distinct())
                {
                    argument.Dispose();
                }

                // After this, CreateService throws for every type, because nothing is registered.
                this.creators.Clear();
            }
        }
    }
}
