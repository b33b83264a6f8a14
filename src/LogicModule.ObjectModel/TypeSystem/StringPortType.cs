using System;

using LogicModule.ObjectModel.TypeSystem.Internal;
using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A port type implementation for <see cref="StringValueObject"/>.
    /// </summary>
    [Serializable]
    public class StringPortType : PortTypeBase
    {
        private readonly int maxLength;

        internal StringPortType(string name, IPortType baseType, int maxLength)
            : base(name, baseType)
        {
            this.maxLength = maxLength;
        }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            // Every value object from this type gets the same maxLength and always
            // OutOfRangeBehavior.Saturation; this type offers no way to pick another behavior.
            return new StringValueObject(this, maxLength, OutOfRangeBehavior.Saturation);
        }
    }
}
