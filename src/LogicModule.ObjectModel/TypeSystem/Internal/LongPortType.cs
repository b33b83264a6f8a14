using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// A port type implementation for <see cref="LongValueObject"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "LongPort", Justification = "This is not a single word.")]
    [CLSCompliant(false)]
    public class LongPortType : PortType<long>
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates long port types; a base type
        /// lets this type pass IsAssignableTo for ports expecting that base type's name.
        /// </summary>
        internal LongPortType(string name, IPortType baseType)
            : base(name, baseType)
        {
        }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            return new LongValueObject(this);
        }
    }
}
