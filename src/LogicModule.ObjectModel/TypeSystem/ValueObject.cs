using System;
using System.Diagnostics.CodeAnalysis;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Base class for typed value object.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public abstract class ValueObject<T> : ValueObjectBase where T : struct
    {
        /// <summary>
        /// Create an instance of ValueObject.
        /// </summary>
        /// <param name="portType">Type of the value object.</param>
        protected ValueObject(IPortType portType) 
            : base(portType)
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value
        {
            // Unboxing throws NullReferenceException when no value is held, for example after
            // BlockGraph.
            get { return (T)base.Value; }
            // Goes through the Validate of the runtime type before it is stored.
            set { base.Value = value; }
        }
        
        /// <summary>Performs an implicit conversion from instance of ValueObject type to native type.</summary>
        /// <param name="valueObject">Value object.</param>
        /// <returns>Native value type.</returns>
        /// <exception cref="NullReferenceException"><paramref name="valueObject" /> is null.</exception>
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "The proposed alternate methods makes no sense, because the functionality is provided by the Value property.")]
        public static implicit operator T(ValueObject<T> valueObject)
        {
            // A null object gives default(T), which is 0 for numbers. An object that holds no
            // value still throws from Value.
            return valueObject == null ? default(T)  : valueObject.Value;
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Value to be converted to native type and validated.</param>
        /// <returns>Converted and validated value.</returns>
        public override object Validate(object value)
        {
            // This default stores null for any input. The numeric classes override it.
            return null;
        }
    }
}
