using System;

namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// Provides a base class for port types.
    /// </summary>
    public abstract class PortTypeBase : IPortType
    {
        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public abstract IValueObject CreateInstance();

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTypeBase"/> class. 
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="baseType">The base port type for the type.</param>
        protected internal PortTypeBase(string name, IPortType baseType)
        {
            Name = name;
            BaseType = baseType;
        }

        /// <summary>
        /// Gets the base port type.
        /// </summary>
        /// <value>The base port type.</value>
        public IPortType BaseType { get; private set; }

        /// <summary>
        /// Gets the name of the port type.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Determines whether the port type can be assigned to another port type
        /// </summary>
        /// <param name="other">The other type.</param>
        /// <returns>True if the type can be assigned to the other.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
        public bool IsAssignableTo(IPortType other)
        {
            // A null other is rejected before the loop reads other.Name.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Starts at this type and follows BaseType until null, so a type is assignable to
            // itself and to every ancestor.
            for (var type = (IPortType)this; type != null; type = type.BaseType)
            {
                // Types compare by Name with ordinal string equality, not by reference; two
                // distinct type objects with equal names are treated as the same type.
                if (type.Name == other.Name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
