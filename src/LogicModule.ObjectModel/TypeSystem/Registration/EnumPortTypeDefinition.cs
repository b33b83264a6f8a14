using System;
using System.Collections.Generic;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a set of allowed values.
    /// </summary>
    /// <remarks>
    /// Using this definition will create a special port type.
    /// </remarks>
    [Serializable]
    public class EnumPortTypeDefinition : PortTypeDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumPortTypeDefinition"/> class.
        /// </summary>
        public EnumPortTypeDefinition()
        {
            // Starts as an empty list so an untouched definition has no allowed values instead of
            // null; the public setter may still replace it, even with null.
            AllowedValues = new List<string>();
        }

        /// <summary>
        /// Gets or sets an enumeration that contains the allowed values for an enumerant port type.
        /// </summary>
        public IEnumerable<string> AllowedValues { get; set; }
    }
}
