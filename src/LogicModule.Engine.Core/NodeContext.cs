/*
 * Gives one node its services: each service type is made through the factory's registration the
 * first time the node asks, then cached and returned on every later request. A persistence service
 * also receives the node-id lookup. Disposing the context disposes the cached services that are
 * disposable and empties the cache, so a later request creates a new instance.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LogicModule.Engine.Core.Proxies;
    using LogicModule.ObjectModel;

    /// <summary>
    /// The services of one node, created from the registrations of the <see cref="NodeContextFactory"/> when the node
    /// first asks for them.
    /// </summary>
    internal sealed class NodeContext : INodeContext, IDisposable
    {
        private readonly NodeContextFactory factory;
        private readonly Func<ILogicNode, string> getNodeId;
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public NodeContext(NodeContextFactory factory, Func<ILogicNode, string> getNodeId)
        {
            this.factory = factory;
            this.getNodeId = getNodeId;
        }

        public T GetService<T>() where T : INodeContextService
        {
            object service;
            if (!this.services.TryGetValue(typeof(T), out service))
            {
                // Throws ArgumentException for an unregistered type; nothing is cached then.
                service = this.factory.CreateService(typeof(T));
                var persistence = service as PersistenceService;
                if (persistence != null)
                {
                    persistence.GetNodeId = this.getNodeId;
                }

                this.services.Add(typeof(T), service);
            }

            return (T)service;
        }

        public void Dispose()
        {
            foreach (var service in this.services.Values.OfType<IDisposable>())
            {
                service.Dispose();
            }

            this.services.Clear();
        }
    }
}
