namespace LogicModule.Engine.Core.LogicPageModel
{
    using System;

    /// <summary>
    /// A port of a node on a logic page.
    /// </summary>
    [Serializable]
    public class NodePort
    {
        /// <summary>
        /// Gets or sets the key of the node in its graph.
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        public string UniqueId { get; set; }
    }
}
