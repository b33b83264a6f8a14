namespace LogicModule.Engine.Core.LogicPageModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A logic page: its nodes in graph order and the connections from outputs to inputs.
    /// </summary>
    [Serializable]
    public class LogicGraph
    {
        /// <summary>
        /// A list of pairs rather than a dictionary: the order of adding is kept, and duplicate
        /// keys are not rejected here.
        /// </summary>
        private readonly List<KeyValuePair<string, NodeDescription>> nodeDescriptions = new List<KeyValuePair<string, NodeDescription>>();
        private readonly List<KeyValuePair<NodePort, NodePort>> connections = new List<KeyValuePair<NodePort, NodePort>>();

        public string PageName { get; set; }

        public string PageId { get; set; }

        /// <summary>
        /// Gets or sets the AppDomain the graph runs in; 0 is the engine's own.
        /// </summary>
        public int AppDomainId { get; set; }

        /// <summary>
        /// Gets the nodes by the key the connections name them with.
        /// </summary>
        public IList<KeyValuePair<string, NodeDescription>> NodeDescriptions
        {
            get { return this.nodeDescriptions; }
        }

        /// <summary>
        /// Gets the connections, each from an output (key) to an input (value).
        /// </summary>
        public IList<KeyValuePair<NodePort, NodePort>> Connections
        {
            get { return this.connections; }
        }

        /// <summary>
        /// Nodes keep the order they were added in.
        /// </summary>
        public void Add(string key, NodeDescription node)
        {
            this.nodeDescriptions.Add(new KeyValuePair<string, NodeDescription>(key, node));
        }

        /// <summary>
        /// The ports are not checked against the node keys here.
        /// </summary>
        public void Add(NodePort output, NodePort input)
        {
            this.connections.Add(new KeyValuePair<NodePort, NodePort>(output, input));
        }
    }
}
