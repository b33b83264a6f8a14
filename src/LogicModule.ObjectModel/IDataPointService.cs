using System;

using LogicModule.ObjectModel.TypeSystem;
using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A service for reading and registering events on <see cref="DataPoint">DataPoints</see>
    /// </summary>
    public interface IDataPointService : INodeContextService
    {
        /// <summary>
        /// Registers the port to listen on the data point at the specified address.
        /// </summary>
        /// <param name="address">The address of the data point.</param>
        /// <param name="valueObject">The value object to register.</param>
        void RegisterEvent(string address, IValueObject valueObject);

        /// <summary>
        /// Unregisters the value object.
        /// </summary>
        /// <param name="valueObject">The value object to unregister.</param>
        void UnregisterEvent(IValueObject valueObject);

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="portType">Type of the data structure.</param>
        /// <returns>The value of the requested type.</returns>
        object GetValue(string address, IPortType portType);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="valueObject">The new value.</param>
        void SetValue(string address, IValueObject valueObject);
    }
}
