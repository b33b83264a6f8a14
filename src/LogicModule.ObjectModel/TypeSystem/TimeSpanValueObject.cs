/*
 * Value object holding a TimeSpan that accepts TimeSpan, DateTime, numeric or text input and
 * saturates out-of-range results through a range function registered once per type.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    [Serializable]
    public class TimeSpanValueObject : NumericValueObject<TimeSpan>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline",
            Justification = "Call of base method require this structure.")]
        static TimeSpanValueObject()
        {
            // The input is clamped as a double and the result is converted, which reads it as
            // seconds.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToTimeSpan(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        internal TimeSpanValueObject(Internal.TimeSpanPortType portType)
            : base(portType, TimeSpan.MinValue, TimeSpan.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        public override object Validate(object value)
        {
            if (value == null)
            {
                return null;
            }
            // The DateTime's ticks become the length, so 864000000000 ticks give one day.
            if (value is DateTime)
            {
                return TimeSpan.FromTicks(((DateTime)value).Ticks);
            }
            if (value is bool)
            {
                ThrowConversionException(value);
            }
            // Numbers count as seconds and strings containing a colon are parsed as TimeSpan text.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToTimeSpan(input));
        }
    }
}
