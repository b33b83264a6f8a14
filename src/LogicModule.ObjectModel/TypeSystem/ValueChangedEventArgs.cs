using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Contains the information about the event when the value of a value object changes.
    /// </summary>
    [Serializable]
    public class ValueChangedEventArgs : EventArgs
    {
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChangedEventArgs"/> class.
        /// </summary>
        /// <param name="newValue">The new value the value object is now holding.</param>
        /// <param name="oldValue">The value the value object was holding.</param>
        /// <param name="name">The name of the value object which was changed.</param>
        public ValueChangedEventArgs(object newValue, object oldValue, string name)
        {
            // Both values are held as object, so handlers cast to the port's value type; nothing
            // here rejects null.
            NewValue = newValue;
            OldValue = oldValue;
            // Name uses a readonly field and the values use private setters, so none of the three
            // can change from outside after construction.
            this.name = name;
        }

        /// <summary>
        /// Gets the new value the value object is now holding.
        /// </summary>
        /// <value>The new value of the value object.</value>
        public object NewValue { get; private set; }

        /// <summary>
        /// Gets the value the value object was holding.
        /// </summary>
        /// <value>The old value of the value object.</value>
        public object OldValue { get; private set; }

        /// <summary>
        /// Gets the name of the value object.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
