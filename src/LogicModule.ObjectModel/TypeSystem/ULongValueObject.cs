using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing unsigned long value object.
    /// </summary>
    [Serializable]
    [CLSCompliant(false)]
    public class ULongValueObject : NumericValueObject<ulong>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static ULongValueObject()
        {
            // Only a double range function is registered for this type.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToUInt64(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        /// <summary>
        /// Covers the full ulong range, with Saturation as the default behavior.
        /// </summary>
        internal ULongValueObject(Internal.ULongPortType portType)
            : base(portType, ulong.MinValue, ulong.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // The culture argument is ignored by this conversion.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToUInt64(input));
        }
    }
}
