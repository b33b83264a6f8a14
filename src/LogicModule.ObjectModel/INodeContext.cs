using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Provides methods to access the services associated with the current node.
    /// This interface is part of the infrastructure layer and cannot be implemented directly.
    /// </summary>
    [System.CLSCompliant(true)]
    public interface INodeContext
    {
        /// <summary>
        /// Gets the service interface of the current node.  The service interface can be used to access service methods.
        /// </summary>
        /// <typeparam name="T">The type of service to load, for instance <see cref="T:LogicModule.ObjectModel.ISchedulerService">ISchedulerService</see>.</typeparam>
        /// <returns>The service of the specified type.</returns>
        /// <exception cref="ArgumentException">No service of the specified type is accessible in this node.</exception>
        T GetService<T>() where T : INodeContextService;
    }
}
