using System;
using System.Collections.Generic;
using LogicModule.ObjectModel.TypeSystem.Internal;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Port type for structures, used when a port has members, each member has a port type.
    /// </summary>
    [Serializable]
    public class StructPortType : PortTypeBase
    {
        internal StructPortType(string name, IPortType baseType, IDictionary<string, IPortType> members)
            : base(name, baseType)
        {
            // Keeps the caller's dictionary itself, so later changes to it affect Members and any
            // instances created afterwards.
            Members = members;
        }

        /// <summary>
        /// Gets a dictionary port types for the port type members.
        /// </summary>
        public IDictionary<string, IPortType> Members { get; private set; }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject"/> with a specific type.
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject"/>.</returns>
        public override IValueObject CreateInstance()
        {
            var structValue = new StructValueObject(this);
            foreach (var portType in Members)
            {
                // Each member gets a fresh value object from its own port type, so nested struct
                // types build their members recursively.
                structValue.AddMember(portType.Key, portType.Value.CreateInstance());
            }

            return structValue;
        }
    }
}
