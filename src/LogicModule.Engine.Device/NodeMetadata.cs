using System.Globalization;

namespace LogicModule.Engine.Device
{
    /// <summary>
    /// Describes one node type listed in the Manifest.json of a node package.
    /// </summary>
    public class NodeMetadata
    {
        /// <summary>
        /// Gets or sets the fully qualified type name of the node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version of the node package.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the path to the extracted assembly holding the node.
        /// </summary>
        public string AssemblyPath { get; set; }

        /// <summary>
        /// Gets or sets the licence model of the node package.
        /// </summary>
        public LicenseModel License { get; set; }

        /// <summary>
        /// Gets the id under which the node is known in its package.
        /// </summary>
        public string StreamId
        {
            // Must match the id that package lookups build from a requested type and version, so
            // both go through the same builder; "A.B" in version "1.0" gives "A.B-1.0".
            get { return BuildStreamId(Name, Version); }
        }

        /// <summary>
        /// Builds the id of a node type in a given version: "&lt;type&gt;-&lt;version&gt;".
        /// </summary>
        /// <param name="nodeType">The fully qualified type name of the node.</param>
        /// <param name="version">The version of the node.</param>
        /// <returns>The id.</returns>
        public static string BuildStreamId(string nodeType, string version)
        {
            // A null argument formats as an empty string, so a missing version still yields an id,
            // such as "A.B-".
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", nodeType, version);
        }
    }
}
