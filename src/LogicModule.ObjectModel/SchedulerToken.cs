using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Identifies an action scheduled with the <see cref="ISchedulerService"/>. Copies of a token are equal.
    /// </summary>
    [Serializable]
    public sealed class SchedulerToken
    {
        /// <summary>
        /// Each new token gets a fresh Guid. Equality and hash depend only on it, so a serialized
        /// copy still matches the original.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        /// <summary>
        /// Determines whether the given object is a token for the same scheduled action.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True if both tokens identify the same action.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as SchedulerToken;
            // null or an object of another type is never equal.
            return other != null && other.id == id;
        }

        /// <summary>
        /// Returns the hash code of the token.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
