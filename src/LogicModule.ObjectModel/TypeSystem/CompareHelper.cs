using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Comparisons of values of one comparable type.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    internal static class CompareHelper<T> where T : IComparable
    {
        public static bool LessThan(T left, T right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool GreaterThan(T left, T right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// For equal values both Min and Max return left. CompareTo takes an object, so value-type
        /// arguments are boxed on every call.
        /// </summary>
        public static T Min(T left, T right)
        {
            return GreaterThan(left, right) ? right : left;
        }

        public static T Max(T left, T right)
        {
            return LessThan(left, right) ? right : left;
        }
    }
}
