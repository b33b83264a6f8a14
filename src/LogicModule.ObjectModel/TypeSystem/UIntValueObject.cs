using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing unsigned integer value object.
    /// </summary>
    [Serializable]
    [CLSCompliant(false)]
    public class UIntValueObject : NumericValueObject<uint>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static UIntValueObject()
        {
            // One range function for each of the long, ulong and double sources, each narrowing
            // its result with ConvertToUInt32.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToUInt32(ConversionFunctions.CatchLongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToUInt32(ConversionFunctions.CatchULongRange(min, max, value)), 
                (min, max, value) => TypeConversion.ConvertToUInt32(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        /// <summary>
        /// Covers the full uint range, with Saturation as the default behavior.
        /// </summary>
        internal UIntValueObject(Internal.UIntPortType portType) : base(portType, uint.MinValue, uint.MaxValue, OutOfRangeBehavior.Saturation)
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
            // The culture argument is ignored by this conversion.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToUInt32(input));
        }
    }
}
