using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Class representing boolean value object.
    /// </summary>
    [Serializable]
    public class BoolValueObject : ValueObject<bool>
    {
        internal BoolValueObject(Internal.BoolPortType portType)
            : base(portType)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // null is passed through rather than converted.
            if (value == null)
            {
                return null;
            }

            try
            {
                return TypeConversion.ConvertToBoolean(value);
            }
            catch (FormatException)
            {
                // Format, cast and overflow failures are all reported as the same conversion
                // error.
                ThrowConversionException(value);
            }
            catch (InvalidCastException)
            {
                ThrowConversionException(value);
            }
            catch (OverflowException)
            {
                ThrowConversionException(value);
            }

            // C# still requires a return here, because the throw happens inside a called method.
            return null;
        }
    }
}
