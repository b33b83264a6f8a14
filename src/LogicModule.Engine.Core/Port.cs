namespace LogicModule.Engine.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes a port of a node as its attributes declare it.
    /// </summary>
    public class Port
    {
        public Port()
        {
            // Starts empty and has no public setter, so it is never null and callers add names to
            // it.
            this.SameTypes = new List<string>();
        }

        public string Name { get; set; }

        public string PortTypeName { get; set; }

        public PortType InputOrOutput { get; set; }

        public int DisplayOrder { get; set; }

        public int InitOrder { get; set; }

        public bool IsInputAsDefault { get; set; }

        public bool IsDefaultShown { get; set; }

        public bool IsRequired { get; set; }

        public bool IsTitleParameter { get; set; }

        /// <summary>
        /// Gets the names of the ports that must have the same type as this one.
        /// </summary>
        public ICollection<string> SameTypes { get; private set; }
    }
}
