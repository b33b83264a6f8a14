using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A value object containing a <see cref="System.String">System.String</see>.
    /// </summary>
    [Serializable]
    public class StringValueObject : ValueObjectBase
    {
        /// <summary>
        /// Never negative: the setter below throws before a negative value is stored.
        /// </summary>
        private int maxLength;

        internal StringValueObject(StringPortType portType, int maxLength, OutOfRangeBehavior outOfRangeBehavior)
            : base(portType)
        {
            // Going through the property rather than the field makes a negative maxLength throw
            // here as well. Zero is allowed, and then any non-empty string is out of range.
            MaxLength = maxLength;
            OutOfRangeBehavior = outOfRangeBehavior;
        }

        /// <summary>
        /// Gets or sets the maximum length of the current string object.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return maxLength;
            }

            set
            {
                if (value < 0)
                {
                    // ThrowRangeException always throws, so the assignment below runs only for
                    // values of 0 or more.
                    ThrowRangeException(string.Format(CultureInfo.InvariantCulture, Messages.NegativeLength, value));
                }

                maxLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the behavior that takes place when an instance of a string class is assigned to an out of range value.
        /// </summary>
        public OutOfRangeBehavior OutOfRangeBehavior { get; set; }

        /// <summary>
        /// Gets or sets the current value contained.
        /// </summary>
        public string Value
        {
            get
            {
                // Null, whether from Validate of null or from BlockGraph, reads as an empty
                // string. Use HasValue to tell "no value" from "".
                return base.Value as string ?? string.Empty;
            }

            set
            {
                // This setter never stores null, but setting null through the base Value or
                // BlockGraph still does.
                base.Value = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets a map containing the metadata for this value object.
        /// </summary>
        public override IDictionary<string, object> Metadata
        {
            get
            {
                // A new dictionary on every call, so changing it does not change this object.
                return new Dictionary<string, object>
                    {
                        { "OutOfRangeBehavior", OutOfRangeBehavior },
                        { "MaxLength", MaxLength },
                    };
            }
        }

        /// <summary>
        /// Defines an implicit conversion of a <see cref="StringValueObject">StringValueObject</see> to a string implicit with <see cref="StringValueObject"/>.Value.
        /// </summary>
        /// <param name="valueObject">The <see cref="StringValueObject">StringValueObject</see> to convert in to a <see cref="System.String">System.String</see>.</param>
        /// <returns>The <see cref="StringValueObject">StringValueObject</see> value as a <see cref="System.String">System.String</see>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "The proposed alternate methods makes no sense, because the functionality is provided by the Value property.")]
        public static implicit operator string(StringValueObject valueObject)
        {
            // A null object gives null here, whereas the Value property never returns null.
            return valueObject != null ? valueObject.Value : null;
        }

        /// <summary>
        /// Validates the given value, converts it, if necessary.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>The validated value, possibly converted.</returns>
        public override object Validate(object value)
        {
            if (value == null)
            {
                // Null is passed through without conversion, so the object can hold no value.
                return null;
            }

            string convertedValue = null;

            try
            {
                convertedValue = TypeConversion.ConvertToString(value);

                // Length counts UTF-16 code units. For example, with MaxLength 5, "abcdefg"
                // becomes "abcde" under Saturation and throws under any other behavior.
                if (null != convertedValue && convertedValue.Length > MaxLength)
                {
                    if (this.OutOfRangeBehavior != OutOfRangeBehavior.Saturation)
                    {
                        var errMsg = string.Format(
                            CultureInfo.InvariantCulture,
                            Messages.OutOfRange,
                            convertedValue.Length,
                            this.MaxLength,
                            this.PortType.Name,
                            convertedValue);

                        // This always throws, so the truncation below runs only under Saturation.
                        this.ThrowRangeException(errMsg);
                    }

                    convertedValue = convertedValue.Substring(0, this.MaxLength);
                }
            }
            catch (FormatException)
            {
                // Only format and cast failures from the conversion are turned into a conversion
                // exception.
                ThrowConversionException(value);
            }
            catch (InvalidCastException)
            {
                ThrowConversionException(value);
            }

            return convertedValue;
        }

        /// <summary>
        /// Applies the given metadata additions to the port.
        /// </summary>
        /// <param name="metadata">A map containing additions.</param>
        public override void ApplyMetadata(IDictionary<string, string> metadata)
        {
            if (metadata == null)
            {
                // Null metadata leaves the object unchanged.
                return;
            }

            // A missing or unconvertible entry gives null and keeps the current MaxLength. A
            // negative number throws through the setter.
            var maxLength = ReadMetadata<int>(metadata, "MaxLength");
            if (maxLength.HasValue)
            {
                MaxLength = maxLength.Value;
            }
        }
    }
}
