namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// The texts the value objects format into their exceptions.
    /// </summary>
    internal static class Messages
    {
        /// <summary>{0}: new maximum, {1}: current minimum.</summary>
        internal const string MaxValueLowerThanMinValue = "The maximum value {0} is lower than the minimum value {1}.";

        /// <summary>{0}: new minimum, {1}: current maximum, {2}: port type.</summary>
        internal const string MinValueHigherThanMaxValue = "The minimum value {0} is higher than the maximum value {1} of type {2}.";

        /// <summary>{0}: the length.</summary>
        internal const string NegativeLength = "The length {0} must not be negative.";

        /// <summary>{0}: the length, {1}: maximum length, {2}: port type.</summary>
        internal const string OutOfRange = "The length {0} exceeds the maximum length {1} of type {2}.";

        /// <summary>{0}: the value, {1}: minimum, {2}: maximum, {3}: port type.</summary>
        internal const string OutOfDefinedRange = "The value {0} is out of the range {1} to {2} of type {3}.";

        /// <summary>{0}: the value, {1}: port type.</summary>
        internal const string UnsupportedConversion = "The value {0} cannot be converted to type {1}.";

        /// <summary>{0}: the value, {1}: port type, {2}: the allowed values.</summary>
        internal const string NotAllowedValue = "The value {0} is not an allowed value of type {1}: {2}.";
    }
}
