namespace LogicModule.Engine.Core.Interfaces
{
    /// <summary>
    /// Finds the assembly that implements a node of a node package.
    /// </summary>
    public interface INodeExtractor
    {
        /// <summary>
        /// fileContainerId is the package id from NodeDescription.FileId. Returns the path of the
        /// assembly for that type and version.
        /// </summary>
        string GetNodeAssemblyPath(string fileContainerId, string nodeType, string version);
    }
}
