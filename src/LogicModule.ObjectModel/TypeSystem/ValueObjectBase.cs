using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// A default implementation of <see cref="IValueObject">IValueObject</see>.
    /// </summary>
    [Serializable]
    public abstract class ValueObjectBase : IValueObject
    {
        /// <summary>
        /// Handlers and the port type are not serialized. After deserialization there are no
        /// subscribers and PortType is null.
        /// </summary>
        [NonSerialized]
        private EventHandler<ValueChangedEventArgs> valueSetEventHandler;
        /// <summary>
        /// The only state here that is serialized, besides WasSet and Name.
        /// </summary>
        private object currentValue;

        [NonSerialized]
        private IPortType portType;

        /// <summary>
        /// Validates the given value, converts it, if necessary.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>The validated value, possibly converted.</returns>
        public abstract object Validate(object value);

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectBase"/> class.
        /// </summary>
        /// <param name="portType">The port type related to the value.</param>
        protected ValueObjectBase(IPortType portType)
        {
            PortType = portType;
        }

        /// <summary>
        /// Event that are raised when value the is set.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueSet
        {
            add
            {
                valueSetEventHandler += value;
            }

            remove
            {
                valueSetEventHandler -= value;
            }
        }

        /// <summary>
        /// Gets or sets the current value contained.
        /// </summary>
        public object Value
        {
            get
            {
                return currentValue;
            }

            set
            {
                // The old value is read before Validate. If Validate throws, the value and WasSet
                // stay unchanged and no event is raised.
                var oldValue = currentValue;
                currentValue = Validate(value);
                // Set to true even when null is stored, as BlockGraph does.
                WasSet = true;
                // Raised on every set, even when the new value equals the old one.
                OnValueSet(currentValue, oldValue);
            }
        }

        /// <summary>
        /// Returns if the value object has a value or not.
        /// </summary>
        public bool HasValue 
        { 
            get
            {
                // False after null is set, even though WasSet is then true.
                return currentValue != null; 
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value object has been set physically or not.
        /// </summary>
        public bool WasSet { get; set; }

        /// <summary>
        /// Gets or sets the name of the value object.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the port type for the object.
        /// </summary>
        public IPortType PortType 
        {
            get
            {
                return portType;
            }

            private set
            {
                portType = value;
            }
        }

        /// <summary>
        /// Gets a map containing the metadata for this value object.
        /// </summary>
        public virtual IDictionary<string, object> Metadata
        {
            get
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Applies the given metadata additions to the port.
        /// </summary>
        /// <param name="metadata">A map containing additions.</param>
        public virtual void ApplyMetadata(IDictionary<string, string> metadata)
        {
        }

        /// <summary>
        /// Converts the value to a string representation.
        /// </summary>
        /// <returns> A string representation of the instance. </returns>
        public override string ToString()
        {
            // Null while Name is unset.
            return Name;
        }

        /// <summary>
        /// Determines whether the value of this port is equal to the given value.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if current value is equal to the given value.</returns>
        public virtual bool ValueEquals(object value)
        {
            var currentValue = Value;
            // Compares with the stored, converted value and does not convert the argument. For
            // example, a stored uint 5 does not equal an int 5.
            return currentValue != null ? currentValue.Equals(value) : value == null;
        }

        /// <summary>
        /// Blocks the value from being passed from a data connection to this value object.
        /// Typically used for null-propagation. Other code should not use this method. 
        /// </summary>
        public void BlockGraph()
        {
            // Goes through Validate and raises ValueSet with a new value of null.
            Value = null;
        }

        /// <summary>
        /// Reads the given key from the metadata mapping and converts the value to the given value type.
        /// </summary>
        /// <param name="metadata">The mapping containing the string key.</param>
        /// <param name="key">The key to read from the mapping.</param>
        /// <typeparam name="T">The type to which the value at the key should be converted.</typeparam>
        /// <returns>A nullable value containing an instance of T.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Already checked in all callers.")]
        protected static T? ReadMetadata<T>(IDictionary<string, string> metadata, string key) where T : struct
        {
            string value;
            // Metadata is not checked for null here, so callers must check it first.
            if (metadata.TryGetValue(key, out value))
            {
                try
                {
                    // Only InvalidCastException is swallowed; any other exception from the
                    // conversion propagates.
                    return TypeConversion.Convert<T>(value);
                }
                catch (InvalidCastException)
                {
                    // Swallow the exception and return the null value object.
                    return default(T?);
                }
            }

            return default(T?);
        }

        /// <summary>
        /// Called when the value of the object is set.
        /// </summary>
        /// <param name="newValue">The value set.</param>
        /// <param name="oldValue">The old value that the new value replaced.</param>
        protected void OnValueSet(object newValue, object oldValue)
        {
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // it null.
            var handler = valueSetEventHandler;

            if (handler != null)
            {
                // The arguments carry Name, which may be null.
                handler(this, new ValueChangedEventArgs(newValue, oldValue, Name));
            }
        }

        /// <summary>
        /// Throws a typed range exception for numerical types. Will add the port type to the message if known. 
        /// </summary>
        /// <param name="number">Number of the exception is adding.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        protected void ThrowRangeException(object number, object minValue, object maxValue)
        {
            // Uses an empty name when PortType is null, as it is after deserialization.
            ThrowRangeException(string.Format(CultureInfo.InvariantCulture, Messages.OutOfDefinedRange, number, minValue, maxValue, PortType != null ? PortType.Name : string.Empty));
        }

        /// <summary>
        /// Throws a typed range exception.
        /// </summary>
        /// <param name="message">Message to display.</param>
        protected void ThrowRangeException(string message)
        {
            // Always throws, so callers can rely on the code after the call not running.
            throw new ValueObjectOutOfRangeException(message, this.Name);
        }

        /// <summary>
        /// Throws a typed conversion exception when conversion functions fail.
        /// </summary>
        /// <param name="value">Object causing the exception.</param>
        protected void ThrowConversionException(object value)
        {
            throw new ValueObjectConversionException(string.Format(CultureInfo.InvariantCulture, Messages.UnsupportedConversion, value, PortType != null ? PortType.Name : string.Empty), Name);
        }
    }
}
