/*
 * Converts port values between their GDS string form and typed .NET values, choosing a conversion
 * by the runtime class of the port type. Two tables pair each supported port type class with a
 * parser and a formatter. The public methods check their arguments, look up the entry and run it.
 * Parsing is lenient: empty, unparseable or overflowing text yields null, while an unsupported
 * port type throws. Date and time port types choose their text format from the port type's name.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using LogicModule.ObjectModel.TypeSystem;
    using LogicModule.ObjectModel.TypeSystem.Internal;

    /// <summary>
    /// Provides methods to convert values to and from GDS values.
    /// </summary>
    public static class GdsValueMapper
    {
        /// <summary>
        /// Keys are matched against the exact type returned by GetType, so a subclass of a listed
        /// port type class finds no entry and is rejected. The integer entries rely on
        /// TypeConversion.Convert, and ConvertFromGds maps format and overflow exceptions from it
        /// to null.
        /// </summary>
        private static readonly Dictionary<Type, Func<IPortType, string, object>> Converters = new Dictionary<Type, Func<IPortType, string, object>>
        {
            { typeof(AnyPortType), (type, value) => value },
            { typeof(BoolPortType), ConvertToBool },
            { typeof(BytePortType), (type, value) => TypeConversion.Convert(typeof(byte), value) },
            { typeof(DateTimePortType), ConvertToDateTime },
            { typeof(DoublePortType), ConvertToDouble },
            { typeof(IntPortType), (type, value) => TypeConversion.Convert(typeof(int), value) },
            { typeof(LongPortType), (type, value) => TypeConversion.Convert(typeof(long), value) },
            { typeof(StringPortType), (type, value) => value },
            { typeof(TimeSpanPortType), ConvertToTimeSpan },
            { typeof(UIntPortType), (type, value) => TypeConversion.Convert(typeof(uint), value) },
            { typeof(ULongPortType), (type, value) => TypeConversion.Convert(typeof(ulong), value) },
            { typeof(UShortPortType), (type, value) => TypeConversion.Convert(typeof(ushort), value) },
        };

        /// <summary>
        /// These formatters mirror the parsers: booleans become "1" or "0", and numbers use the
        /// invariant culture so the output never depends on the machine's culture. Each lambda
        /// unboxes to one exact type, so a value whose type differs from the one the port implies
        /// throws InvalidCastException.
        /// </summary>
        private static readonly Dictionary<Type, Func<IPortType, object, string>> Serializers = new Dictionary<Type, Func<IPortType, object, string>>
        {
            { typeof(AnyPortType), (type, value) => value.ToString() },
            { typeof(BoolPortType), (type, value) => (bool)value ? "1" : "0" },
            { typeof(BytePortType), (type, value) => ((byte)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(DateTimePortType), ConvertFromDateTime },
            { typeof(DoublePortType), ConvertFromDouble },
            { typeof(IntPortType), (type, value) => ((int)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(LongPortType), (type, value) => ((long)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(StringPortType), (type, value) => (string)value },
            { typeof(TimeSpanPortType), ConvertFromTimeSpan },
            { typeof(UIntPortType), (type, value) => ((uint)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(ULongPortType), (type, value) => ((ulong)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(UShortPortType), (type, value) => ((ushort)value).ToString(CultureInfo.InvariantCulture) },
        };

        public static object ConvertFromGds(IValueObject valueObject, object value)
        {
            if (valueObject == null)
            {
                throw new ArgumentNullException("valueObject");
            }

            // A null value returns before the port type is looked up, so a null value with an
            // unsupported port type yields null instead of throwing.
            if (value == null)
            {
                return null;
            }

            return ConvertFromGds(valueObject.PortType, value);
        }

        public static object ConvertFromGds(IPortType portType, object value)
        {
            if (portType == null)
            {
                throw new ArgumentNullException("portType");
            }

            Func<IPortType, string, object> converter;
            if (!Converters.TryGetValue(portType.GetType(), out converter))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LogMessages.TypeCantBeConvertedFromGds, portType.Name), "portType");
            }

            // Any value that is not a string becomes null through the as cast and is treated like
            // empty text, so it also returns null.
            var toParse = value as string;
            if (string.IsNullOrEmpty(toParse))
            {
                return null;
            }

            // Only FormatException and OverflowException are turned into null; any other exception
            // reaches the caller. Parsers that reject input on their own also return null, for
            // example "yes" for a bool port.
            try
            {
                return converter(portType, toParse);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        public static string ConvertToGds(IValueObject valueObject)
        {
            if (valueObject == null)
            {
                throw new ArgumentNullException("valueObject");
            }

            var portType = valueObject.PortType;
            Func<IPortType, object, string> serializer;
            // Unlike ConvertFromGds, the type lookup comes before the null check, so an
            // unsupported port type throws even when the value is null.
            if (!Serializers.TryGetValue(portType.GetType(), out serializer))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LogMessages.TypeCantBeConvertedToGds, portType.Name, valueObject.Name), "valueObject");
            }

            var value = valueObject.Value;
            if (value == null)
            {
                return null;
            }

            return serializer(portType, value);
        }

        private static string ConvertFromDouble(IPortType type, object value)
        {
            return ((double)value).ToString("r", CultureInfo.InvariantCulture);
        }

        private static string ConvertFromDateTime(IPortType type, object value)
        {
            const string DateFormat = "yyyy-MM-dd";
            const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            // A port type named "DATE", in any letter case, gets a date-only string; every other
            // name also includes the time of day, and ConvertToDateTime makes the same choice when
            // parsing.
            string format = type.Name.ToUpperInvariant() == "DATE" ? DateFormat : DateTimeFormat;
            return ((DateTime)value).ToString(format, CultureInfo.InvariantCulture);
        }

        private static string ConvertFromTimeSpan(IPortType type, object value)
        {
            const string TimeFormat = "hh\\:mm\\:ss";
            // A "TIME" port is written as a clock-style string; any other TimeSpan port is written
            // as total seconds, so 90 seconds becomes "90" and 1.5 seconds becomes "1.5".
            if (type.Name.ToUpperInvariant() == "TIME")
            {
                return ((TimeSpan)value).ToString(TimeFormat, CultureInfo.InvariantCulture);
            }
            else
            {
                return ((TimeSpan)value).TotalSeconds.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static object ConvertToBool(IPortType portType, string toParse)
        {
            // Only the exact strings "0" and "1" are accepted; "true" or " 1" falls through and
            // yields null.
            switch (toParse)
            {
                case "0":
                    return false;

                case "1":
                    return true;
            }

            return null;
        }

        private static object ConvertToDouble(IPortType portType, string toParse)
        {
            double? value = ToDouble(toParse);
            return value == null ? null : (object)value.Value;
        }

        private static object ConvertToDateTime(IPortType portType, string toParse)
        {
            const string DateFormat = "yyyy-MM-dd";
            const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            string format = portType.Name.ToUpperInvariant() == "DATE" ? DateFormat : DateTimeFormat;
            DateTime result;
            // The text must match the format exactly. AssumeLocal treats the parsed value as local
            // time because the strings carry no time zone.
            if (!DateTime.TryParseExact(toParse, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {
                return null;
            }

            return result;
        }

        private static object ConvertToTimeSpan(IPortType portType, string toParse)
        {
            if (portType.Name.ToUpperInvariant() == "TIME")
            {
                const string TimeFormat = "hh\\:mm\\:ss";
                TimeSpan value;
                // For example, "01:30:00" parses to one hour and thirty minutes; text in any other
                // shape yields null.
                if (!TimeSpan.TryParseExact(toParse, TimeFormat, null, out value))
                {
                    return null;
                }

                return value;
            }
            else
            {
                double? value = ToDouble(toParse);
                if (value == null)
                {
                    return null;
                }

                // Text is read as seconds, so "90" gives one minute thirty seconds and "1.5e2"
                // gives 150 seconds because exponents are allowed.
                return TimeSpan.FromSeconds(value.Value);
            }
        }

        private static double? ToDouble(string toParse)
        {
            // Leading or trailing signs, surrounding spaces, thousands separators and exponents
            // are accepted under the invariant culture. For example, " 1,234.5 " parses as 1234.5
            // and "5-" parses as -5.
            const NumberStyles NumberStyleAnything = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
            double value;
            if (!double.TryParse(toParse, NumberStyleAnything, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }

            return value;
        }
    }
}
