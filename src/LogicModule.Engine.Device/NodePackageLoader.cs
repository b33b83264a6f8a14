using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using LogicModule.Engine.Core;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.SignatureHelper;

using Newtonsoft.Json.Linq;

using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;

namespace LogicModule.Engine.Device
{
    /// <summary>
    /// Loads node packages into a shared folder from a <see cref="IFilePersistenceService"/>.
    /// </summary>
    public class NodePackageLoader : MarshalByRefObjectDisposableBase, INodePackageLoader, INodeExtractor
    {
        private const string ManifestFilename = "Manifest.json";

        private readonly object syncObject = new object();
#if CODE_ANALYSIS
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The disposable type is returned.")]
#endif
        private readonly ILogger logger;
#if CODE_ANALYSIS
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "This type does not own the dependency.")]
#endif
        private readonly IFilePersistenceService persistence;

        private readonly string nodeDirectory;

        private readonly string rootCertificateFilePath;

        private readonly string unsignedLogicNotesDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodePackageLoader" /> class.
        /// </summary>
        /// <param name="logger">The logger to use for diagnostics.</param>
        /// <param name="persistence">The persistence service.</param>
        /// <param name="nodeDirectory">The directory to be used to hold extracted node files.</param>
        /// <param name="rootCertificateFilePath">The full path to the Root certificate that is used to validate the logicnote signature.</param>
        /// <param name="unsignedLogicNotesDirectory">The directory to the Signature directory that contains all certificates for unsigned logic notes.</param>
        public NodePackageLoader(ILogger logger, IFilePersistenceService persistence, string nodeDirectory, string rootCertificateFilePath, string unsignedLogicNotesDirectory)
        {
            this.persistence = persistence;
            this.logger = logger;
            this.nodeDirectory = nodeDirectory;
            this.rootCertificateFilePath = rootCertificateFilePath;
            this.unsignedLogicNotesDirectory = unsignedLogicNotesDirectory;
            this.NodeContainers = new Dictionary<string, NodePackageData>();
        }

        /// <summary>
        /// Gets a dictionary of all loaded node package containers.
        /// This includes container IDs as keys and <see cref="NodePackageData"/> as values.
        /// </summary>
        public IDictionary<string, NodePackageData> NodeContainers { get; private set; }

        /// <summary>
        /// Loads all the node packages indentified in <paramref name="nodePackages"/> into file containers
        /// and extracts the files of each container to a sub folder in the NodeDirectory.
        /// </summary>
        /// <param name="nodePackages">A collection of node packages data.</param>
        /// <exception cref="NodePackageException">If a failure occurs while loading the node packages.</exception>
        public void UpdateNodeList(IEnumerable<NodePackageData> nodePackages)
        {
            if (nodePackages == null)
            {
                this.logger.LogWarning(null, string.Format(CultureInfo.InvariantCulture, Resources.NodePackagesIsNull));
                return;
            }

            lock (this.syncObject)
            {
                HashSet<string> deadNodePackages = new HashSet<string>(this.NodeContainers.Keys);
                foreach (NodePackageData nodePackage in nodePackages)
                {
                    if (nodePackage == null || string.IsNullOrWhiteSpace(nodePackage.FilePath) || string.IsNullOrWhiteSpace(nodePackage.FileContainerId))
                    {
                        string packageDescription = nodePackage != null ? string.Format(CultureInfo.InvariantCulture, "ID: {0}, path: {1}", nodePackage.FileContainerId, nodePackage.FilePath) : "<null>";
                        throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.NodePackagesHasInvalidEntry, packageDescription));
                    }

                    if (this.NodeContainers.ContainsKey(nodePackage.FileContainerId))
                    {
                        // The file is still there and we have already extracted the files. Just updated the path.
                        this.NodeContainers[nodePackage.FileContainerId].FilePath = nodePackage.FilePath;
                    }
                    else
                    {
                        try
                        {
                            // We are processing a new package.
                            using (Stream packageStream = this.persistence.LoadNodePackage(nodePackage.FilePath))
                            {
                                ExtractArchive(packageStream, this.GetNodePath(nodePackage.FileContainerId), nodePackage);
                            }
                        }
                        catch (ArchiveException e)
                        {
                            throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.NodeArchiveError, nodePackage.FilePath, string.Empty, string.Empty, e), e);
                        }

                        if (nodePackage.License != LicenseModel.LogicNode)
                        {
                            string devId;
                            bool developerInfoOk = false;
                            nodePackage.DeveloperInfo.TryGetValue("OID.2.5.4.41", out devId);
                            if (!string.IsNullOrEmpty(devId))
                            {
                                devId += ".";
                                developerInfoOk = nodePackage.Nodes.All(s => s.StartsWith(devId, StringComparison.OrdinalIgnoreCase));
                            }

                            if (!developerInfoOk)
                            {
                                throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.DeveloperIdError, nodePackage.FileContainerId));
                            }
                        }

                        this.NodeContainers.Add(nodePackage.FileContainerId, nodePackage);
                    }

                    deadNodePackages.Remove(nodePackage.FileContainerId);
                }

                foreach (string fileId in deadNodePackages)
                {
                    try
                    {
                        this.persistence.DeleteDirectory(this.GetNodePath(fileId), true);
                        this.NodeContainers.Remove(fileId);
                    }
                    catch (IOException e)
                    {
                        this.logger.LogError(null, Resources.DeletionError, fileId, e);
                    }
                }
            }
        }

        /// <summary>
        /// For a given primary <paramref name="fileContainerId"/> and a <paramref name="nodeType"/> version <paramref name="version"/> the function returns the path to the related node assembly.
        /// </summary>
        /// <param name="fileContainerId">The file container ID.</param>
        /// <param name="nodeType">The fully qualified name of the node to create.</param>
        /// <param name="version">The version number of the node to create.</param>
        /// <returns>A path to the assembly containing the node's implementation.</returns>
        /// <exception cref="NodePackageException">If the package identified by <paramref name="fileContainerId"/> or node cannot be found or loaded.</exception>
        /// <exception cref="System.Exception">Miscellaneous exception may be thrown for other reasons, for example OutOfMemoryException.</exception>
        public string GetNodeAssemblyPath(string fileContainerId, string nodeType, string version)
        {
            lock (this.syncObject)
            {
                NodePackageData package;

                if (!this.NodeContainers.TryGetValue(fileContainerId, out package))
                {
                    throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.StreamNotFound, fileContainerId, nodeType, version));
                }

                var streamId = NodeMetadata.BuildStreamId(nodeType, version);
                if (package.Nodes != null && package.Nodes.Contains(streamId))
                {
                    return package.AssemblyPath;
                }

                throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.NodePackageMissingNode, nodeType, version, package.FilePath));
            }
        }

        private static bool ShouldExtract(ZipArchiveEntry entry)
        {
            if (entry.IsDirectory)
            {
                return false;
            }

            // Only load the manifest file and .dll files.
            return (entry.Key.Equals(ManifestFilename, StringComparison.OrdinalIgnoreCase)) || entry.Key.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
        }

        private static void Extract(IArchiveEntry entry, string path, string filePath)
        {
            using (Stream stream = entry.OpenEntryStream())
            {
                string outputPath = EnsureOutputDirectoryExists(path, filePath);
                using (Stream output = File.Open(outputPath, FileMode.Create))
                {
                    stream.CopyTo(output);
                }
            }
        }

        private static string EnsureOutputDirectoryExists(string rootPath, string filePath)
        {
            string path = Path.Combine(rootPath, filePath);
            string directoryToCreate = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directoryToCreate) && !Directory.Exists(directoryToCreate))
            {
                Directory.CreateDirectory(directoryToCreate);
            }

            return path;
        }

        private static bool IsWithinDirectory(string rootPath, string filePath)
        {
            string root = Path.GetFullPath(rootPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(Path.Combine(rootPath, filePath));
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private string GetNodePath(string fileContainerId)
        {
            return Path.Combine(this.nodeDirectory, fileContainerId);
        }

        private void ExtractArchive(Stream stream, string path, NodePackageData packageData)
        {
            using (ZipArchive zipArchive = ZipArchive.Open(stream, null))
            {
                Dictionary<string, string> developerInfo;

                if (!this.CheckSignature(zipArchive, out developerInfo))
                {
                    // No need to extract this node if the signature wasn't verified.
                    return;
                }

                List<string> nodes = new List<string>();
                foreach (var zipEntry in zipArchive.Entries)
                {
                    string filePath = zipEntry.Key;

                    if (Path.DirectorySeparatorChar == '/')
                    {
                        // Normalize backslash separators on platforms that use / as path separator.
                        filePath = filePath.Replace('\\', '/');
                    }

                    if (ShouldExtract(zipEntry))
                    {
                        if (!IsWithinDirectory(path, filePath))
                        {
                            throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.NodeArchiveError, packageData.FilePath, filePath, string.Empty, string.Empty));
                        }

                        if (!File.Exists(Path.Combine(path, filePath)))
                        {
                            Extract(zipEntry, path, filePath);
                        }
                    }

                    if (zipEntry.Key == ManifestFilename)
                    {
                        try
                        {
                            var metaData = this.GetNodeMetadata(path, zipEntry.Key);

                            if (metaData.Count() > 0)
                            {
                                packageData.AssemblyPath = metaData.First().AssemblyPath;
                                packageData.License = metaData.First().License;

                                foreach (var nodeMetadata in metaData)
                                {
                                    nodes.Add(nodeMetadata.StreamId);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw new NodePackageException(string.Format(CultureInfo.InvariantCulture, Resources.ManifestParserError, path, e), e);
                        }
                    }
                }

                packageData.SetNodes(nodes);
                packageData.SetDeveloperInfo(developerInfo);
            }
        }

        private bool CheckSignature(ZipArchive zipArchive, out Dictionary<string, string> developerInfo)
        {
            switch (SignatureHelper.SignatureHelper.CheckSignature(zipArchive, this.GetSignatureFileStream(zipArchive),
                this.rootCertificateFilePath, out developerInfo))
            {
                case SignatureHelper.SignatureHelper.CheckStatus.Ok:
                    return true;
                case SignatureHelper.SignatureHelper.CheckStatus.SignatureInvalid:
                    throw new NodePackageException(Resources.InvalidSignature);
                case SignatureHelper.SignatureHelper.CheckStatus.CertificateInvalid:
                    throw new NodePackageException(Resources.SignatureValidButModified);
            }

            return false;
        }

        private Stream GetSignatureFileStream(ZipArchive zipArchive)
        {
            var signatureFile = zipArchive.Entries.FirstOrDefault(e => e.Key == "Signed.xml");

            // Old format. Contains signature file.
            if (signatureFile != null)
            {
                return signatureFile.OpenEntryStream();
            }

            // New format. Find the unsigned LogicNote for our node type.
            var manifestFile = zipArchive.Entries.FirstOrDefault(e => e.Key == ManifestFilename);
            if (manifestFile != null)
            {
                Tuple<string, string> assemblyAndVersion = GetVersionFromMetadata(manifestFile.OpenEntryStream());
                if (assemblyAndVersion != null)
                {
                    string logicNoteFileName = Path.Combine(this.unsignedLogicNotesDirectory,
                        string.Format(CultureInfo.InvariantCulture, "{0}-{1}.xml", Path.GetFileNameWithoutExtension(assemblyAndVersion.Item1), assemblyAndVersion.Item2));

                    if (File.Exists(logicNoteFileName))
                    {
                        return new FileStream(logicNoteFileName, FileMode.Open, FileAccess.Read);
                    }
                }
            }

            throw new NodePackageException(Resources.NoSignatureAvailable);
        }

        private IEnumerable<NodeMetadata> GetNodeMetadata(string path, string fileName)
        {
            string manifestFilename = path + Path.DirectorySeparatorChar + fileName;

            IEnumerable<NodeMetadata> nodeMetadata = null;

            using (var streamReader = new StreamReader(manifestFilename))
            using (var reader = new Newtonsoft.Json.JsonTextReader(streamReader))
            {
                var json = JToken.Load(reader);

                var nodes = json.SelectToken("Nodes");
                var manifestVersion = (string)json.SelectToken("Version");
                var assemblyName = (string)json.SelectToken("Assembly");
                var licenseModel = (string)json.SelectToken("License");

                if (nodes != null && manifestVersion != null && assemblyName != null)
                {
                    var assemblyPath = path + Path.DirectorySeparatorChar + assemblyName;

                    if (string.IsNullOrEmpty(licenseModel) || !Enum.TryParse(licenseModel, true, out LicenseModel license))
                    {
                        license = LicenseModel.LogicNode;
                    }

                    nodeMetadata = nodes
                        .Select(x => new NodeMetadata
                            {
                                Version = manifestVersion,
                                AssemblyPath = assemblyPath,
                                Name = (string)x["Type"],
                                License = license
                            })
                        .Where(x => x.Name != null)
                        .ToArray();
                }

                if (manifestVersion == null || assemblyName == null)
                {
                    // Log the whole manifest text to help diagnose the invalid entry.
                    string jsonTxt = File.ReadAllText(manifestFilename);
                    this.logger.LogError(null, Resources.ManifestInvalid, jsonTxt);
                }
            }

            return nodeMetadata;
        }

        private static Tuple<string, string> GetVersionFromMetadata(Stream stream)
        {
            using (var streamReader = new StreamReader(stream))
            using (var reader = new Newtonsoft.Json.JsonTextReader(streamReader))
            {
                var json = JToken.Load(reader);

                var manifestVersion = (string)json.SelectToken("Version");
                var assemblyName = (string)json.SelectToken("Assembly");

                if (manifestVersion != null && assemblyName != null)
                {
                    return new Tuple<string, string>(assemblyName, manifestVersion);
                }
            }

            return null;
        }
    }
}
