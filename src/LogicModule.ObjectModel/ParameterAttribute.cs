using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Declares a property of a logic node as a parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ParameterAttribute : PortAttribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether the parameter value is shown as the title of the node.
        /// </summary>
        public bool AsTitle { get; set; }
    }
}
