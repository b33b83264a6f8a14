using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using LogicModule.ObjectModel.TypeSystem.Internal;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A base class for value objects containing range validation and unit support functionality.
    /// </summary>
    /// <typeparam name="T">The type of the value to contain and manage.</typeparam>
    [Serializable]
    public abstract class NumericValueObject<T> : ValueObject<T> where T : struct, IComparable
    {
        private T maxValue;
        private T minValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericValueObject{T}"/> class.
        /// </summary>
        /// <param name="portType">Port type for the object.</param>
        /// <param name="minValue">Minimum allowed value for assignment.</param>
        /// <param name="maxValue">Maximum allowed value for assignment.</param>
        /// <param name="outOfRangeBehavior">Defines the behavior when assigning a value that is out of range.</param>
        protected NumericValueObject(PortType<T> portType, T minValue, T maxValue, OutOfRangeBehavior outOfRangeBehavior)
            : base(portType)
        {
            // The fields are set directly, so the setters' ordering checks do not apply to the
            // initial bounds.
            this.minValue = minValue;
            this.maxValue = maxValue;
            OutOfRangeBehavior = outOfRangeBehavior;
        }

        /// <summary>
        /// Gets or sets the unit of the value.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed value for this object. 
        /// </summary>
        /// <value>The maximum allowed value for this object. </value>
        public virtual T MaxValue
        {
            get
            {
                return maxValue;
            }

            set
            {
                // A maximum equal to the minimum is allowed. To shift a range upward, for example
                // 0..10 to 20..30, set MaxValue first.
                if (CompareHelper<T>.LessThan(value, MinValue))
                {
                    var errorMessage = string.Format(CultureInfo.InvariantCulture, Messages.MaxValueLowerThanMinValue, value, MinValue);
                    ThrowRangeException(errorMessage);
                }

                maxValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum allowed value for this object. 
        /// </summary>
        /// <value>The minimum allowed value for this object. </value>
        public virtual T MinValue
        {
            get
            {
                return minValue;
            }

            set
            {
                // To shift a range downward, set MinValue first. Otherwise the new minimum is
                // compared against the old maximum.
                if (CompareHelper<T>.GreaterThan(value, MaxValue))
                {
                    var errorMessage = string.Format(CultureInfo.InvariantCulture, Messages.MinValueHigherThanMaxValue, value, MaxValue, PortType.Name);
                    ThrowRangeException(errorMessage);
                }

                minValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the behavior that takes place when an instance of a value class is assigned to an out of range value.
        /// </summary>
        public OutOfRangeBehavior OutOfRangeBehavior { get; set; }

        /// <summary>
        /// Gets a map containing the metadata for this value object.
        /// </summary>
        public override IDictionary<string, object> Metadata
        {
            get
            {
                // Builds a new dictionary on each read. Editing it does not change the object.
                return new Dictionary<string, object>
                    {
                        { "OutOfRangeBehavior", OutOfRangeBehavior },
                        { "MinValue", MinValue },
                        { "MaxValue", MaxValue },
                        { "Unit", Unit },
                    };
            }
        }

        /// <summary>
        /// Applies the given metadata additions to the port.
        /// </summary>
        /// <param name="metadata">A map containing additions.</param>
        public override void ApplyMetadata(IDictionary<string, string> metadata)
        {
            base.ApplyMetadata(metadata);
            if (metadata == null)
            {
                return;
            }

            // MinValue is applied before MaxValue. If the current range is 0..10, metadata with
            // MinValue 20 and MaxValue 30 fails at MinValue.
            var minValue = ReadMetadata<T>(metadata, "MinValue");
            if (minValue.HasValue)
            {
                MinValue = minValue.Value;
            }

            var maxValue = ReadMetadata<T>(metadata, "MaxValue");
            if (maxValue.HasValue)
            {
                MaxValue = maxValue.Value;
            }

            // A present "Unit" key always overwrites the unit, even with a null value.
            if (metadata.ContainsKey("Unit"))
            {
                Unit = metadata["Unit"];
            }
        }

        /// <summary>
        /// Registers functions that tries to catch otherwise uncatchable data types.
        /// </summary>
        /// <param name="functions">The functions to register.</param>
        protected static void RegisterCatchRangeFunctions(params Func<T, T, object, T>[] functions)
        {
            // Appends to the list for this closed T. Calling it again adds duplicates, which are
            // tried in registration order.
            CatchRangeFunctions.AddRange(functions);
        }

        /// <summary>
        /// Tries to assign a value and determine how the object should handle out of range input.
        /// </summary>
        /// <param name="value">A value to assign.</param>
        /// <param name="convertFunction">A function that converts an object to <typeparamref name="T"/>.</param>
        /// <returns>
        /// A <typeparamref name="T"/> that is in range for this number object, or null.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="convertFunction"/> is null.</exception>
        /// <exception cref="LogicModule.ObjectModel.TypeSystem.ValueObjectOutOfRangeException"> If the number is out of range and <see cref="NumericValueObject{T}.OutOfRangeBehavior"/> is set to throw exception.</exception>
        protected object NumericValidate(object value, Func<object, CultureInfo, T> convertFunction)
        {
            // Null skips conversion and range checks. This check comes before the null-function
            // check.
            if (value == null)
            {
                return null;
            }

            if (convertFunction == null)
            {
                throw new ArgumentNullException("convertFunction");
            }

            try
            {
                T result = convertFunction(value, CultureInfo.InvariantCulture);
                if (OutOfRangeBehavior == OutOfRangeBehavior.Saturation)
                {
                    // Clamps to MaxValue, then to MinValue. With range 0..100, 150 becomes 100 and
                    // -5 becomes 0.
                    return CompareHelper<T>.Max(CompareHelper<T>.Min(MaxValue, result), MinValue);
                }

                // Both bounds are inclusive.
                if (CompareHelper<T>.LessThan(result, MinValue) || CompareHelper<T>.GreaterThan(result, MaxValue))
                {
                    ThrowRangeException(result, MinValue, MaxValue);
                }

                return result;
            }
            catch (OverflowException)
            {
                // Under Exception behavior the raw input is reported. Under any other behavior the
                // fallback conversions below are tried.
                if (OutOfRangeBehavior == OutOfRangeBehavior.Exception)
                {
                    ThrowRangeException(value, MinValue, MaxValue);
                }
            }            
            catch (FormatException)
            {
                // Format and cast failures report a conversion error whatever the out-of-range
                // behavior.
                ThrowConversionException(value);
            }
            catch (InvalidCastException)
            {
                ThrowConversionException(value);
            }

            // used if the conversion fails due to an out of range exception
            foreach (var convert in CatchRangeFunctions)
            {
                // Fallbacks receive the current bound fields. The first one that does not overflow
                // wins. Only OverflowException moves on to the next, and any other exception
                // leaves this method.
                try
                {
                    // if this throws, try the next convert
                    return convert(minValue, maxValue, value);
                }
                catch (OverflowException)
                {
                }
            }

            // Unable to convert.
            ThrowRangeException(value, MinValue, MaxValue);
            // Reached only if ThrowRangeException returns.
            return null;
        }

        /// <summary>
        /// A static field of a generic class exists once per closed T. It is shared by every
        /// subclass and instance using that T.
        /// </summary>
        private static readonly List<Func<T, T, object, T>> CatchRangeFunctions = new List<Func<T, T, object, T>>();

        /// <summary>
        /// A collection of functions that make it possible to catch exceptions in numeric conversions.
        /// </summary>
        protected static class ConversionFunctions
        {
            internal static decimal CatchDoubleRange<TBound>(TBound min, TBound max, object value) where TBound : IConvertible, IComparable
            {
                // The first clamp runs in double, so huge inputs fit into decimal without
                // overflow. The second clamp runs in decimal because converting a double to
                // decimal keeps at most 15 significant digits. For example, long.MaxValue becomes
                // 9223372036854780000, which is then clamped back. NaN ends up as min, because
                // double.CompareTo orders NaN below every number.
                double result = CompareHelper<double>.Max(CompareHelper<double>.Min(Convert.ToDouble(max, CultureInfo.InvariantCulture), TypeConversion.ConvertToDouble(value)), Convert.ToDouble(min, CultureInfo.InvariantCulture));
                return Math.Max(Convert.ToDecimal(min, CultureInfo.InvariantCulture), Math.Min(Convert.ToDecimal(max, CultureInfo.InvariantCulture), Convert.ToDecimal(result)));
            }

            [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "min", Justification = "Do not narrow negative values to ulong.")]
            internal static ulong CatchULongRange<TBound>(TBound min, TBound max, object value) where TBound : IConvertible, IComparable
            {
                // The lower bound is not used, so negative bounds are never converted to ulong.
                return CompareHelper<ulong>.Min(Convert.ToUInt64(max, CultureInfo.InvariantCulture), TypeConversion.ConvertToUInt64(value));
            }

            internal static long CatchLongRange<TBound>(TBound min, TBound max, object value) where TBound : IConvertible, IComparable
            {
                // An input outside the long range throws OverflowException here, and the next
                // fallback is tried.
                return CompareHelper<long>.Max(CompareHelper<long>.Min(Convert.ToInt64(max, CultureInfo.InvariantCulture), TypeConversion.ConvertToInt64(value)), Convert.ToInt64(min, CultureInfo.InvariantCulture));
            }

            internal static int CatchIntRange<TBound>(TBound min, TBound max, object value) where TBound : IConvertible, IComparable
            {
                return CompareHelper<int>.Max(CompareHelper<int>.Min(Convert.ToInt32(max, CultureInfo.InvariantCulture), TypeConversion.ConvertToInt32(value)), Convert.ToInt32(min, CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// The bounds are turned into whole seconds, rounded inward. A maximum of 10.5 s
            /// becomes 10 and a minimum of -10.5 s becomes -10. The result is in seconds.
            /// </summary>
            internal static decimal CatchDoubleRange(TimeSpan min, TimeSpan max, object value)
            {
                // Extra length truncated from min and max. 
                return CatchDoubleRange(Math.Ceiling(min.TotalSeconds), Math.Floor(max.TotalSeconds), value);
            }
         }
    }
}
