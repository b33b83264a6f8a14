namespace LogicModule.Engine.Core.LogicPageModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A node of a logic page: its type in a node package and its configuration.
    /// </summary>
    [Serializable]
    public class NodeDescription
    {
        /// <summary>
        /// FileId is not set here. LogicRuntime rejects graphs whose nodes lack a type, a FileId or
        /// a version.
        /// </summary>
        public NodeDescription(string type, string version)
        {
            this.Type = type;
            this.Version = version;
            // Starts empty, and the setter is private, so callers fill this dictionary in place.
            this.Config = new Dictionary<string, object>();
        }

        public string Type { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the id of the node package.
        /// </summary>
        public string FileId { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Gets the values of the node's inputs and parameters by port name.
        /// </summary>
        public IDictionary<string, object> Config { get; private set; }
    }
}
