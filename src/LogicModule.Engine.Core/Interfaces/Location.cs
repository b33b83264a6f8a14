namespace LogicModule.Engine.Core.Interfaces
{
    using System;

    /// <summary>
    /// A place in the logic: a page, optionally a node on it and a port of that node.
    /// </summary>
    [Serializable]
    public class Location
    {
        /// <summary>
        /// Node and port stay null when not given.
        /// </summary>
        public Location(string page)
            : this(page, null, null)
        {
        }

        public Location(string page, string node)
            : this(page, node, null)
        {
        }

        public Location(string page, string node, string port)
        {
            this.Page = page;
            this.Node = node;
            this.Port = port;
        }

        /// <summary>
        /// The setters are private, so a location cannot change after it is built. Serializable, so
        /// it can reach a logger in another AppDomain.
        /// </summary>
        public string Page { get; private set; }

        public string Node { get; private set; }

        public string Port { get; private set; }
    }
}
