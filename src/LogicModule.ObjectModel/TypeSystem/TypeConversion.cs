/*
 * Converts arbitrary objects to the port system's native types and back to text, using the
 * invariant culture. Convert looks up a converter by target type and returns the value unchanged
 * when no converter matches; ConvertToString looks up a serializer by the value's runtime type.
 * The numeric converters share TryGetNumber, which turns TimeSpans into seconds and sends strings
 * containing "." through double parsing, so fractional text can feed integer targets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LogicModule.ObjectModel.TypeSystem
{
    internal static class TypeConversion
    {
        /// <summary>
        /// Keyed by exact target type; string maps to ConvertToString, so Convert(typeof(string),
        /// x) serializes x.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, object>> Converters = new Dictionary<Type, Func<object, object>>
        {
            { typeof(bool), value => ConvertToBoolean(value) },
            { typeof(TimeSpan), value => ConvertToTimeSpan(value) },
            { typeof(DateTime), value => ConvertToDateTime(value) },
            { typeof(double), value => ConvertToDouble(value) },
            { typeof(int), value => ConvertToInt32(value) },
            { typeof(byte), value => ConvertToByte(value) },
            { typeof(ushort), value => ConvertToUInt16(value) },
            { typeof(uint), value => ConvertToUInt32(value) },
            { typeof(long), value => ConvertToInt64(value) },
            { typeof(ulong), value => ConvertToUInt64(value) },
            { typeof(string), ConvertToString },
        };

        /// <summary>
        /// For a type with no converter the value comes back unchanged, so the cast succeeds only
        /// if the value already is a T.
        /// </summary>
        public static T Convert<T>(object value)
        {
            return (T)Convert(typeof(T), value);
        }

        public static object Convert(Type type, object value)
        {
            if (Converters.TryGetValue(type, out var converter))
            {
                return converter(value);
            }

            return value;
        }

        public static bool ConvertToBoolean(object value)
        {
            try
            {
                if (value is bool b)
                {
                    return b;
                }
                return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // Text other than "True" or "False" throws FormatException above and is retried as
                // an integer: "1" gives true and "0" gives false, while "yes" still fails with
                // FormatException from ToInt32.
                return System.Convert.ToBoolean(System.Convert.ToInt32(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
        }

        public static TimeSpan ConvertToTimeSpan(object value)
        {
            if (value is TimeSpan time)
            {
                return time;
            }
            // Only strings containing a colon are read as TimeSpan text, so "01:30:00" gives 90
            // minutes; all other input is read as seconds, so "90" and 90 both give 90 seconds.
            if (value is string s && s.Contains(":"))
            {
                if (TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var timeSpan))
                {
                    return timeSpan;
                }
                throw new FormatException($"Could not parse {value}");
            }
            return TimeSpan.FromSeconds(TryGetNumber(System.Convert.ToDouble, value));
        }

        public static DateTime ConvertToDateTime(object value)
        {
            if (value is DateTime dateTime)
            {
                return dateTime;
            }
            if (value is string s && !string.IsNullOrEmpty(s))
            {
                // AdjustToUniversal converts a parsed time that carries an offset to UTC.
                return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            }
            // Null, empty strings and every value that is neither a DateTime nor a string end
            // here.
            throw new InvalidCastException();
        }

        public static double ConvertToDouble(object value)
        {
            return TryGetNumber(System.Convert.ToDouble, value);
        }

        public static int ConvertToInt32(object value)
        {
            return TryGetNumber(System.Convert.ToInt32, value);
        }

        public static byte ConvertToByte(object value)
        {
            return TryGetNumber(System.Convert.ToByte, value);
        }

        public static ushort ConvertToUInt16(object value)
        {
            return TryGetNumber(System.Convert.ToUInt16, value);
        }

        public static uint ConvertToUInt32(object value)
        {
            return TryGetNumber(System.Convert.ToUInt32, value);
        }

        public static long ConvertToInt64(object value)
        {
            return TryGetNumber(System.Convert.ToInt64, value);
        }

        public static ulong ConvertToUInt64(object value)
        {
            return TryGetNumber(System.Convert.ToUInt64, value);
        }

        /// <summary>
        /// Keyed by exact runtime type. Double uses the round-trip format and TimeSpan the constant
        /// format, such as 01:30:00. DateTime is cut to whole seconds with no zone marker.
        /// DataPoint values throw instead of serializing.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>> Serializers = new Dictionary<Type, Func<object, string>>
        {
            { typeof(string), value => (string)value },
            { typeof(bool), value => ((bool)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(int), value => ((int)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(byte), value => ((byte)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(ushort), value => ((ushort)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(uint), value => ((uint)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(long), value => ((long)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(ulong), value => ((ulong)value).ToString(CultureInfo.InvariantCulture) },
            { typeof(double), value => ((double)value).ToString("r", CultureInfo.InvariantCulture) },
            { typeof(TimeSpan), value => ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture) },
            { typeof(DateTime), value => ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
            { typeof(DataPoint), value => throw new InvalidCastException()  },
        };

        public static string ConvertToString(object value)
        {
            if (value == null)
            {
                return null;
            }
            var type = value.GetType();

            if (Serializers.TryGetValue(type, out var serializer))
            {
                return serializer(value);
            }

            // Types without a serializer fall back to their own ToString.
            return value.ToString();
        }
        
        /// <summary>
        /// The invariant culture's separator is ".". For example, ConvertToInt32("2.7") parses 2.7
        /// as a double and rounds it to 3, and a 90-second TimeSpan gives 90. Strings without "."
        /// go straight to the Convert method, so "42" works but "2,7" is not read as a fraction.
        /// </summary>
        private static T TryGetNumber<T>(Func<object, IFormatProvider, T> convertFunction, object value)
        {
            if (value is T t)
            {
                return t;
            }
            if (value is TimeSpan time)
            {
                return convertFunction(time.TotalSeconds, CultureInfo.InvariantCulture);
            }
            if (value is string s && s.Contains(CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator))
            {
                if (double.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var number))
                {
                    return convertFunction(number, CultureInfo.InvariantCulture);
                }
                throw new FormatException($"Could not parse double {value}");
            }
            // Values already of type T were returned above; others, such as 300 passed for a byte,
            // rely on the Convert overload, which throws OverflowException when out of range.
            return convertFunction(value, CultureInfo.InvariantCulture);
        }
    }
}
