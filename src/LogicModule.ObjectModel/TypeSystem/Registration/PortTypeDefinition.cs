using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// Defines a port type.
    /// </summary>
    [Serializable]
    public abstract class PortTypeDefinition
    {
        /// <summary>
        /// Gets or sets the base type that the type inherits from.
        /// </summary>
        public string BaseType { get; set; }

        /// <summary>
        /// Gets or sets the name of the port type.
        /// </summary>
        public string Name { get; set; }
    }
}
