using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Declares a property of a logic node as an input port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class InputAttribute : PortAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputAttribute"/> class.
        /// </summary>
        public InputAttribute()
        {
            // Defaults to true, so an [Input] port is an input unless the attribute sets IsInput =
            // false.
            IsInput = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the port is an input by default rather than a parameter.
        /// </summary>
        public bool IsInput { get; set; }
    }
}
