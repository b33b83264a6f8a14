using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Common base of the attributes that declare a property of a logic node as a port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public abstract class PortAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortAttribute"/> class.
        /// </summary>
        protected PortAttribute()
        {
            // Ports are shown by default. Nodes opt out with IsDefaultShown = false. DisplayOrder,
            // IsRequired and InitOrder keep their defaults of 0 and false.
            IsDefaultShown = true;
        }

        /// <summary>
        /// Gets or sets the position of the port in the display of the node.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the port is shown when the node is placed.
        /// </summary>
        public bool IsDefaultShown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the port must be connected or set.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the order in which the port is initialized; values of 0 or less come last.
        /// </summary>
        public int InitOrder { get; set; }
    }
}
