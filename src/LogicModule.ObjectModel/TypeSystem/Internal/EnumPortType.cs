using System.Collections.Generic;

namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// A port type implementation for <see cref="EnumValueObject"/>.
    /// </summary>
    public class EnumPortType : PortTypeBase
    {
        internal EnumPortType(string name, IPortType baseType, IEnumerable<string> allowedValues)
            : base(name, baseType)
        {
            // Copies into a new list so later changes to the caller's sequence do not alter this
            // type; a null sequence throws ArgumentNullException here.
            AllowedValues = new List<string>(allowedValues);
        }

        /// <summary>
        /// Gets an enumeration containing the names of the enum <see cref="EnumValueObject.Value"/>.
        /// </summary>
        public IEnumerable<string> AllowedValues { get; private set; }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            return new EnumValueObject(this, AllowedValues);
        }
    }
}
