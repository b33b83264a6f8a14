using System;
using System.Collections.Generic;
using System.Globalization;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A value object holding one of the allowed values of its enum type.
    /// </summary>
    [Serializable]
    public class EnumValueObject : ValueObjectBase
    {
        private readonly List<string> allowedValues;

        internal EnumValueObject(Internal.EnumPortType portType, IEnumerable<string> allowedValues)
            : base(portType)
        {
            // Copies the sequence once, so later changes to the source do not change what is
            // accepted. A null sequence throws ArgumentNullException.
            this.allowedValues = new List<string>(allowedValues);
        }

        /// <summary>
        /// Gets the values this object accepts.
        /// </summary>
        public IEnumerable<string> AllowedValues
        {
            get
            {
                return allowedValues;
            }
        }

        /// <summary>
        /// Gets or sets the current value contained.
        /// </summary>
        public new string Value
        {
            get
            {
                // Yields null when the stored value is not a string.
                return base.Value as string;
            }

            set
            {
                base.Value = value;
            }
        }

        /// <summary>
        /// Validates the given value: it must be one of the allowed values.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>The value as string.</returns>
        public override object Validate(object value)
        {
            // Null is accepted even though it is not among the allowed values.
            if (value == null)
            {
                return null;
            }

            string convertedValue = null;
            try
            {
                convertedValue = TypeConversion.ConvertToString(value);
            }
            catch (InvalidCastException)
            {
                ThrowConversionException(value);
            }

            // List.Contains uses default string equality, which is ordinal and case-sensitive, so
            // "on" does not match "On".
            if (!allowedValues.Contains(convertedValue))
            {
                // The message names the type as empty when no port type is set.
                ThrowRangeException(string.Format(CultureInfo.InvariantCulture, Messages.NotAllowedValue, convertedValue, PortType != null ? PortType.Name : string.Empty, string.Join(", ", allowedValues)));
            }

            return convertedValue;
        }
    }
}
