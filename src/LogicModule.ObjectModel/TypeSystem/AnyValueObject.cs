using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A value object that takes a value of any type as it is.
    /// </summary>
    [Serializable]
    public class AnyValueObject : ValueObjectBase
    {
        /// <summary>
        /// Internal, so instances are created only inside this assembly, from an AnyPortType.
        /// </summary>
        internal AnyValueObject(Internal.AnyPortType portType)
            : base(portType)
        {
        }

        /// <summary>
        /// Validates the given value; any value is accepted unchanged.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>The value.</returns>
        public override object Validate(object value)
        {
            // No conversion or check is done. Every object, including null, is returned unchanged.
            return value;
        }
    }
}
