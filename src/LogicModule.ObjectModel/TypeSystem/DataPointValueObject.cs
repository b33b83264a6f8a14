using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A value object holding a <see cref="DataPoint"/>.
    /// </summary>
    [Serializable]
    public class DataPointValueObject : ValueObject<DataPoint>
    {
        internal DataPointValueObject(Internal.DataPointPortType portType)
            : base(portType)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be validated.</param>
        /// <returns>The validated data point.</returns>
        public override object Validate(object value)
        {
            // Null and any boxed DataPoint are returned unchanged. No other type is converted to a
            // DataPoint.
            if (value == null || value is DataPoint)
            {
                return value;
            }

            ThrowConversionException(value);
            // Reached only if ThrowConversionException returns.
            return null;
        }
    }
}
