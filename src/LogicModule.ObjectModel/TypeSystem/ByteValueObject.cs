/*
 * Holds byte port values bounded from 0 to 255, with OutOfRangeBehavior.Saturation. Validate
 * converts input with ConvertToByte inside the base NumericValidate.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing byte value object.
    /// </summary>
    [Serializable]
    public class ByteValueObject : NumericValueObject<byte>
    {
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static ByteValueObject()
        {
            // Runs once, before the class is first used. It registers converters for int, long,
            // ulong and double inputs, each applying the matching ConversionFunctions range
            // function with min and max before ConvertToByte.
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToByte(ConversionFunctions.CatchIntRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToByte(ConversionFunctions.CatchLongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToByte(ConversionFunctions.CatchULongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToByte(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        internal ByteValueObject(Internal.BytePortType portType)
            : base(portType, byte.MinValue, byte.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // The lambda ignores the culture argument.
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToByte(input));
        }
    }
}
