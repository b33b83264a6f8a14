using System;
using System.Collections.Generic;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a port consisting of a group of member port types.
    /// </summary>
    [Serializable]
    public class StructPortTypeDefinition : PortTypeDefinition
    {
        private readonly IDictionary<string, string> members;

        /// <summary>
        /// Initializes a new instance of the <see cref="StructPortTypeDefinition"/> class.
        /// </summary>
        public StructPortTypeDefinition()
        {
            // Members exposes this dictionary directly and has no setter, so callers fill it in
            // place; keys are member names, values are port type names.
            members = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets a mapping between the member name and the member port type name. 
        /// </summary>
        /// <value>
        /// A mapping between the member name and the member port type name. 
        /// </value>
        public IDictionary<string, string> Members
        {
            get
            {
                return members;
            }
        }
    }
}
