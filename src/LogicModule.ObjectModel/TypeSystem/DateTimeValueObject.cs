using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing date and time value object.
    /// </summary>
    [Serializable]
    public class DateTimeValueObject : NumericValueObject<DateTime>
    {
        /// <summary>
        /// Saturates to the MinValue and MaxValue properties. No fallback conversions are
        /// registered for DateTime, so an overflow ends in a range exception.
        /// </summary>
        internal DateTimeValueObject(Internal.DateTimePortType portType)
            : base(portType, DateTime.MinValue, DateTime.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // The culture argument is ignored here.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToDateTime(input));
        }
    }
}
