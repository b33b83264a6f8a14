using System;
using System.Collections.Generic;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Describes a data point: the port type of its values and the metadata for value objects of it.
    /// </summary>
    [Serializable]
    public struct DataPoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint"/> struct.
        /// </summary>
        /// <param name="portType">The name of the port type of the data point's values.</param>
        /// <param name="metadata">The metadata to apply to value objects of the data point.</param>
        public DataPoint(string portType, IDictionary<string, string> metadata)
        {
            // Metadata keeps the caller's dictionary reference. default(DataPoint) has a null
            // PortType and null Metadata.
            PortType = portType;
            Metadata = metadata;
        }

        /// <summary>
        /// Gets the name of the port type of the data point's values.
        /// </summary>
        public string PortType { get; }

        /// <summary>
        /// Gets the metadata to apply to value objects of the data point.
        /// </summary>
        public IDictionary<string, string> Metadata { get; }
    }
}
