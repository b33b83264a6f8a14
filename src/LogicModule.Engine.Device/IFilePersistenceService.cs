using System.Collections.Generic;
using System.IO;

// ReSharper disable once CheckNamespace
namespace LogicModule.Engine.Device
{
    /// <summary>
    /// Device file access rooted at the path given to SetBasePath. The paths passed to the other
    /// members are resolved against that base. When the base is null or empty, they must be
    /// absolute. The caller owns the Stream from LoadNodePackage and must dispose it. The root
    /// document is chosen from the device configuration values rather than from a path.
    /// </summary>
    public interface IFilePersistenceService
    {
        /// <summary>
        /// Sets the base path for file operations
        /// </summary>
        /// <param name="basePath">The base path for file operations</param>
        void SetBasePath(string basePath);

        /// <summary>
        /// Opens graph document contents for read through a text stream
        /// </summary>
        /// <param name="deviceConfigValues">Dictionary of configuration settings for the device</param>
        /// <returns>TextReader for the root document file</returns>
        TextReader OpenRootDocument(IDictionary<string, string> deviceConfigValues);
        
        /// <summary>
        /// Opens a document contents for read through a text stream. Will use paths and file names it originally have been
        /// called with and open the file contents from the that file. The file name is determined by <paramref name="relativePath"/>.
        /// </summary>
        /// <param name="relativePath">Relative path relative to the base path. If the base it null or empty <paramref name="relativePath"/> need to be absolute otherwise it will be interpreted as relative</param>
        /// <returns>TextReader for the document file</returns>
        TextReader OpenGraphDocument(string relativePath);

        /// <summary>
        /// Opens a document contents for read through a binary stream. Will use paths and file name it originally have been
        /// called with and open the file contents from the that file. The file name is determined by <paramref name="relativePath"/>.
        /// </summary>
        /// <param name="relativePath">Relative path relative to the base path. If the base it null or empty <paramref name="relativePath"/> need to be absolute otherwise it will be interpreted as relative</param>
        /// <remarks>When done with the stream it must be disposed.</remarks>
        /// <returns>Stream for the file</returns>
        Stream LoadNodePackage(string relativePath);

        /// <summary>
        /// Deletes a directory
        /// </summary>
        /// <param name="relativePath">Directory to remove. If the base it null or empty <paramref name="relativePath"/> need to be absolute otherwise it will be interpreted as relative</param>
        /// <param name="recursive">Whether or not to delete content in subfolders</param>
        void DeleteDirectory(string relativePath, bool recursive);
    }
}
