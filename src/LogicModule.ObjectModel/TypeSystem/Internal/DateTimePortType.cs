using System;

namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// A port type implementation for <see cref="DateTimeValueObject"/>.
    /// </summary>
    public class DateTimePortType : PortType<DateTime>
    {
        internal DateTimePortType(string name, IPortType baseType)
            : base(name, baseType)
        {
        }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            // Returns a fresh DateTimeValueObject on every call, created with this port type as
            // its type, so callers never receive a shared instance.
            return new DateTimeValueObject(this);
        }
    }
}
