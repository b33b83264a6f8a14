using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace LogicModule.Engine.Device
{
    /// <summary>
    /// This interface is used to load node packages and update node meta data
    /// </summary>
    public interface INodePackageLoader
    {
        /// <summary>
        /// A dictionary mapping from Unique identifier [String] to node package for the device
        /// </summary>
        IDictionary<string, NodePackageData> NodeContainers { get; }

        /// <summary>
        /// Update the collection of node containers and  delete any file links which have been 
        /// removed from the "nodePackages" parameter.
        /// </summary>
        /// <param name="nodePackages">Collection of nodePackages to be updated (and deleted if any link has been
        /// deleted from the collection)</param>
        void UpdateNodeList(IEnumerable<NodePackageData> nodePackages);
    }
}
