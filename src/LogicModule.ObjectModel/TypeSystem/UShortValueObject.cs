/*
 * Value object holding a ushort from 0 to 65535, with saturation as its out-of-range behaviour. A
 * static constructor registers the clamping functions once per type, and Validate converts input
 * through the shared ushort conversion.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing unsigned short value object.
    /// </summary>
    [Serializable]
    [CLSCompliant(false)]
    public class UShortValueObject : NumericValueObject<ushort>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static UShortValueObject()
        {
            // Four functions are registered. Each passes min, max and value through a different
            // ConversionFunctions range helper and converts the result to ushort.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToUInt16(ConversionFunctions.CatchIntRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToUInt16(ConversionFunctions.CatchLongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToUInt16(ConversionFunctions.CatchULongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToUInt16(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        internal UShortValueObject(Internal.UShortPortType portType)
            : base(portType, ushort.MinValue, ushort.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        /// <exception cref="ValueObjectOutOfRangeException" />
        public override object Validate(object value)
        {
            // The culture argument is ignored because the conversion always uses the invariant
            // culture; for example, "12.6" becomes 13.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToUInt16(input));
        }
    }
}
