using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing double value object.
    /// </summary>
    [Serializable]
    public class DoubleValueObject : NumericValueObject<double>
    {
        /// <summary>
        /// No fallback conversions are registered for double. An OverflowException under saturation
        /// goes straight to the range exception.
        /// </summary>
        internal DoubleValueObject(Internal.DoublePortType portType)
            : base(portType, double.MinValue, double.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToDouble(input));
        }
    }
}
