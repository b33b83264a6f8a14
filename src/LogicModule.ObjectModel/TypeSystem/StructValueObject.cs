using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A structure consisting of other value objects.
    /// </summary>
    [Serializable]
    public sealed class StructValueObject : ValueObjectBase, IValueObject
    {
        /// <summary>
        /// Guards rebuilding of the struct value, both when the whole struct is set and when a
        /// single member is set.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// True while the struct pushes values into its members, so that their ValueSet handlers do
        /// not each rebuild base.Value.
        /// </summary>
        private bool suppressValueSet;

        internal StructValueObject(StructPortType portType)
            : base(portType)
        {
            Members = new Dictionary<string, IValueObject>();
        }

        /// <summary>
        /// Gets a mapping of structure members and their values.
        /// <para>This collection can be modified.</para>
        /// </summary>
        public IDictionary<string, IValueObject> Members { get; private set; }

        /// <summary>
        /// Gets or sets a collection of the current values of the members of the struct.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "The collection is in this case the value, which has to be replaced.")]
        public IDictionary<string, object> Value
        {
            get
            {
                // Null until a value is set; otherwise it is the dictionary that Validate built.
                return (IDictionary<string, object>)base.Value;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                ((IValueObject)this).Value = value;
            }
        }

        object IValueObject.Value 
        {
            // Note, there exist a specific Value property as well, so this is necessary when 
            // accessed through interface.
            get { return base.Value; }

            set
            {
                lock (syncObject)
                {
                    // Assigning a member raises its ValueSet on this thread. The flag makes the
                    // handler added in AddMember skip its own rebuild.
                    suppressValueSet = true;

                    try
                    {
                        if (value != null)
                        {
                            var valueDictionary = value as IDictionary<string, object>;

                            if (valueDictionary == null)
                            {
                                throw new ArgumentException("The value for a StructValueObject is not convertable to IDictionary<string,object>", "value");
                            }

                            foreach (var kvp in Members)
                            {
                                object valueForKey;
                                // A member whose key is missing from the given dictionary keeps
                                // its value, and keys that are not members are ignored.
                                if (valueDictionary.TryGetValue(kvp.Key, out valueForKey))
                                {
                                    kvp.Value.Value = valueForKey;
                                }
                            }
                        }
                        else
                        {
                            // Null was passed, clear all members.
                            foreach (var kvp in Members)
                            {
                                kvp.Value.Value = null;
                            }
                        }
                    }
                    finally
                    {
                        // Reset in finally so that a member throwing from Validate does not leave
                        // later member updates suppressed.
                        suppressValueSet = false;
                    }

                    // Validate rebuilds the dictionary from Members. For example, with members a
                    // and b, setting {a:1, c:2} stores {a: validated 1, b: b's current value}.
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// Validates the given value, converts it, if necessary.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>The validated value, possibly converted.</returns>
        public override object Validate(object value)
        {
            var newValue = value as IDictionary<string, object>;
            if (newValue == null)
            {
                // Invalid type, never corresponds to valid state.
                return null;
            }

            // The result always has exactly the member keys, whatever keys the input has.
            return Members.ToDictionary(pair => pair.Key, pair => newValue.ContainsKey(pair.Key) ? pair.Value.Validate(newValue[pair.Key]) : pair.Value.Value);
        }

        /// <summary>
        /// Determines whether the value of this port is equal to the given value.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the values are equal.</returns>
        public override bool ValueEquals(object value)
        {
            // A struct without a value equals only null.
            if (base.Value == null)
            {
                return value == null;
            }

            var otherStruct = value as IDictionary<string, object>;
            if (otherStruct != null)
            {
                // Each member compares with its own ValueEquals, so members apply their own
                // equality.
                if (Members.Any(pair => !otherStruct.ContainsKey(pair.Key) || !pair.Value.ValueEquals(otherStruct[pair.Key])))
                {
                    return false;
                }

                // The other also need to be checked, as the member lists can be different, but with similar members.
                return otherStruct.Keys.All(key => Members.ContainsKey(key));
            }

            // A value that is not a dictionary is never equal.
            return false;
        }

        /// <summary>
        /// Adds a named member of type <see cref="IValueObject"/> to the structure.
        /// </summary>
        /// <param name="key">The member key.</param>
        /// <param name="value">The value of the member</param>
        internal void AddMember(string key, IValueObject value)
        {
            // A duplicate key throws here, before any handler is attached.
            Members.Add(key, value);

            // Keeps the struct value in step when a member is set directly.
            value.ValueSet += (s, e) =>
            {
                if (!suppressValueSet)
                {
                    lock (syncObject)
                    {
                        // Copies, so that dictionaries already handed out are not mutated. With no
                        // struct value yet, it starts from the current values of all members.
                        var newValue = new Dictionary<string, object>(Value ?? GetDefaultValue());

                        newValue[key] = value.Value;
                        // This goes through Validate and raises the struct's own ValueSet.
                        base.Value = newValue;
                    }
                }
            };
        }

        private IDictionary<string, object> GetDefaultValue()
        {
            return Members.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Value);
        }
    }
}
