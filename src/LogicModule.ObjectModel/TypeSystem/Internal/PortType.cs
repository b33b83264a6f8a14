namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// Defines a port type with the specified value type.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public abstract class PortType<T> : PortTypeBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortType{T}"/> class. 
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="baseType">The base port type for the type.</param>
        protected internal PortType(string name, IPortType baseType)
            : base(name, baseType)
        {
        }
    }
}
