using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing integer value object.
    /// </summary>
    [Serializable]
    public class IntValueObject : NumericValueObject<int>
    {
        /// <summary>
        /// Fallbacks are tried in order: long, ulong, double. Each one clamps to the current
        /// bounds. With the default range, a long of 5,000,000,000 becomes 2,147,483,647.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Call of base method require this structure.")]
        static IntValueObject()
        {
            RegisterCatchRangeFunctions(
                (min, max, value) => TypeConversion.ConvertToInt32(ConversionFunctions.CatchLongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToInt32(ConversionFunctions.CatchULongRange(min, max, value)),
                (min, max, value) => TypeConversion.ConvertToInt32(ConversionFunctions.CatchDoubleRange(min, max, value)));
        }

        internal IntValueObject(Internal.IntPortType portType)
            : base(portType, int.MinValue, int.MaxValue, OutOfRangeBehavior.Saturation)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            return NumericValidate(value, (input, culture) => TypeConversion.ConvertToInt32(input));
        }
    }
}
