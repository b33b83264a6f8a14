/*
 * Holds long port values over the full long range, with OutOfRangeBehavior.Saturation. Validate
 * converts input with ConvertToInt64 inside the base NumericValidate.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing long value object.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "LongValue", Justification = "This is not a single word.")]
    public class LongValueObject : NumericValueObject<long>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static LongValueObject()
        {
            // Runs once, before the class is first used. Only ulong and double inputs get range
            // functions here; each passes min and max to ConversionFunctions before
            // ConvertToInt64.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToInt64(ConversionFunctions.CatchULongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToInt64(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        internal LongValueObject(Internal.LongPortType portType)
            : base(portType, long.MinValue, long.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // The conversion does not use the culture argument.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToInt64(input));
        }
    }
}
