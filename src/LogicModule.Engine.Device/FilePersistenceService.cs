using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using LogicModule.Engine.Core.Interfaces;

namespace LogicModule.Engine.Device
{
	/// <summary>
	/// A FilePersistenceService is responsible for loading a graph model and all of its associated actions and nodes from
	/// the file system.
	/// </summary>
	public class FilePersistenceService : IFilePersistenceService
	{
		#region Fields

		/// <summary>
		/// Null until SetBasePath runs; every path built before that fails in Path.Combine.
		/// </summary>
		private string rootPath;
		private readonly ILogger logger;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FilePersistenceService"/> class.
		/// </summary>
		/// <param name="logger">The log writer.</param>
		public FilePersistenceService(ILogger logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			this.logger = logger;
		}

		#endregion

		/// <summary>
		/// Sets the base path from which to begin file operations.
		/// </summary>
		/// <param name="basePath">The base path</param>
		public void SetBasePath(string basePath)
		{
			if (string.IsNullOrWhiteSpace(basePath))
			{
				throw new ArgumentNullException("basePath", "Project base directory was null");
			}

			if (!Directory.Exists(basePath))
			{
				throw new DirectoryNotFoundException(string.Format(CultureInfo.InvariantCulture, "Project base directory not found: {0}", basePath));
			}

			// we append a / to make sure the GetRelativePath returns a full URI reference
			rootPath = basePath + "/";
		}

		/// <summary>
		/// Opens the named root file and returns it if it exists.
		/// </summary>
		/// <param name="deviceConfigValues">Optional device config values for identifying which root file to load in case more than one root exists</param>
		/// <returns>
		/// A <see langword="TextReader" /> for the requested data file.
		/// </returns>
		[SuppressMessage("Microsoft.Naming", "CA2204", Justification = "Intentional spelling.")]
		public TextReader OpenRootDocument(IDictionary<string, string> deviceConfigValues)
		{
			//Load rootFile
			const string logic = "logic";//(do not convert to resource)
			string logicPath = PrependBasePath(logic);
			// Only the first subdirectory of logic is used. GetDirectories returns them in no
			// fixed order.
			string[] logicDirectories = Directory.GetDirectories(logicPath);
			if (logicDirectories.Length == 0)
			{
				// The 'logic' directory contains no directories.
				throw new DirectoryNotFoundException(logicPath + " contains no directories.");
			}
			string deviceTiles = Path.Combine(logicDirectories[0], "devicetiles");
			// GetFullPath resolves the combined path to an absolute one.
			string[] deviceTilesFiles = Directory.GetFiles(Path.GetFullPath(deviceTiles));
			if (deviceTilesFiles.Length == 0)
			{
				// The 'logic/<ID>/devicetiles' directory contains no files.
				throw new FileNotFoundException(deviceTiles + " contains no files.");
			}
			string roots = PrependBasePath("roots");
			string[] rootFiles = Directory.GetFiles(roots);
			if (rootFiles.Length == 0)
			{
				// The 'roots' directory contains no files.
				throw new FileNotFoundException(roots + " contains no files.");
			}
			// The choice depends on the number of device tile files, not root files. With one
			// tile, the first file in roots is opened whatever its name.
			if (deviceTilesFiles.Length == 1)
			{
				// There is only one root document so just use that regardless of what the config values are.
				return new StreamReader(rootFiles[0]);
			}

			// There is more than one root document so we need to check the config values to know which one to use.
			// The algorithm is this:
			// If the logical name matches, use that
			// Else if the device name matches, use that
			// Else if there is exactly 1 device tile root that does not have the draft ID, use that
			// Else throw an exception

			var devices = new List<Tuple<string, string, string>>();
			foreach (string deviceTilesFile in deviceTilesFiles)
			{
				string deviceTileContent;
				using (var deviceTilesStreamReader = new StreamReader(deviceTilesFile))
				{
					deviceTileContent = deviceTilesStreamReader.ReadToEnd();
				}
				// Tiles without a table of contents are skipped. If all are skipped, nothing is
				// selected and the exception below is thrown.
				string tableOfContents = GetValueFromXmlTag(deviceTileContent, "conf:TableOfContents");
				if (!string.IsNullOrEmpty(tableOfContents))
				{
					string logicalName = GetValueFromXmlTag(deviceTileContent, "conf:LogicalName");
					string name = GetValueFromXmlTag(deviceTileContent, "conf:Name");
					const string logMessage = "Found device tile file with logicalName '{0}', name '{1}' and table of contents '{2}'";
					logger.LogDebug(null, logMessage, logicalName, name, tableOfContents);
					// Item1 is the logical name, Item2 the display name, Item3 the table of
					// contents, which names the root file.
					devices.Add(Tuple.Create(logicalName, name, tableOfContents));
				}
			}

			string deviceName = string.Empty;
			string appDeviceName = string.Empty;
			if (deviceConfigValues != null)
			{
				// On a missing key TryGetValue sets the value to null, which the IsNullOrEmpty
				// checks below accept.
				deviceConfigValues.TryGetValue("DeviceName", out deviceName);
				deviceConfigValues.TryGetValue("AppDeviceName", out appDeviceName);
			}

			logger.LogInfo(null, "Looking for device tile using config values: DeviceName = '{0}', AppDeviceName = '{1}'", deviceName, appDeviceName);

			string selectedRoot = string.Empty;
			if (!string.IsNullOrEmpty(deviceName))
			{
				// use device name
				Tuple<string, string, string> selectedTile = devices.Find(t => t.Item1 == deviceName);
				if (selectedTile != null)
				{
					selectedRoot = selectedTile.Item3;
					logger.LogInfo(null, "Using device tile with matching logical name: '{0}'", deviceName);
				}
			}

			if (string.IsNullOrEmpty(selectedRoot) && !string.IsNullOrEmpty(appDeviceName))
			{
				Tuple<string, string, string> selectedTile = devices.Find(t => t.Item2 == appDeviceName);
				if (selectedTile != null)
				{
					selectedRoot = selectedTile.Item3;
					logger.LogInfo(null, "Using device tile with matching display name: '{0}'", appDeviceName);
				}
			}

			if (string.IsNullOrEmpty(selectedRoot))
			{
				List<Tuple<string, string, string>> validTiles = devices.FindAll(t => t.Item3 != Guid.Empty.ToString()); // ignore draft root IDs
				// With none or several candidates nothing is selected.
				if (validTiles.Count == 1)
				{
					selectedRoot = validTiles[0].Item3;
					logger.LogInfo(null, "Using the only valid non-draft device tile.");
				}
			}

			if (string.IsNullOrEmpty(selectedRoot))
			{
				throw new FileNotFoundException("Cannot find device with name '" + appDeviceName + "' or logical name '" + deviceName + "' in " + deviceTiles);
			}

			// For example, table of contents "abc" gives "roots/$abc.bin".
			string rootFilename = Path.Combine(roots, "$" + selectedRoot + ".bin");
			if (!File.Exists(rootFilename))
			{
				throw new FileNotFoundException("Cannot not find root file: " + rootFilename);
			}

			logger.LogInfo(null, "Using root file '{0}'", rootFilename);

			return new StreamReader(rootFilename);
		}

		/// <summary>
		/// Opens the named graph and returns it if it exists.
		/// </summary>
		/// <param name="relativePath">The relative path to the named graph file.</param>
		/// <returns>A TextReader for the requested data file.</returns>
		public TextReader OpenGraphDocument(string relativePath)
		{
			// The caller disposes the reader. A missing file throws FileNotFoundException.
			return new StreamReader(PrependBasePath(relativePath + ".bin"));
		}

		/// <summary>
		/// Loads the node package.
		/// The caller of this method is responsible for disposing of the returned stream.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <returns>A node package stream or null if there is no node package.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller will dispose of stream.")]
		public Stream LoadNodePackage(string relativePath)
		{
			// A missing directory throws DirectoryNotFoundException; only an empty one gives null.
			// With several files, the first one found is opened.
			string[] packageFiles = Directory.GetFiles(PrependBasePath(Path.Combine(relativePath, "logicnodecollection")));
			if(packageFiles.Length < 1)
			{
				return null;
			}

			return File.OpenRead(packageFiles[0]);
		}

		/// <summary>
		/// Deletes the directory at the given relative path.
		/// </summary>
		/// <param name="relativePath">The relative path.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		public void DeleteDirectory(string relativePath, bool recursive)
		{
			// The path is used as given, against the current directory, not combined with the base
			// path.
			if (Directory.Exists(relativePath))
			{
				Directory.Delete(relativePath, recursive);
			}
		}

		private string PrependBasePath(string path)
		{
			return Path.Combine(rootPath, path);
		}

		/// <summary>
		/// A plain text search, not an XML parse. It finds the first exact opening tag with no
		/// attributes and returns the raw text up to the next closing tag, without decoding
		/// entities. For example, "&lt;a&gt;x&lt;/a&gt;" with tag "a" gives "x". A missing tag
		/// gives an empty string.
		/// </summary>
		private static string GetValueFromXmlTag(string xmlContent, string xmlTag)
		{
			if (xmlContent.Length == 0)
			{
				return string.Empty;
			}

			string openingTag = "<" + xmlTag + ">";
			string endingTag = "</" + xmlTag + ">";

			int start = xmlContent.IndexOf(openingTag, StringComparison.Ordinal);
			if (start == -1)
			{
				return string.Empty;
			}

			// The search for the closing tag starts at the opening tag, so an earlier closing tag
			// is not matched.
			int end = xmlContent.IndexOf(endingTag, start, StringComparison.Ordinal);
			if (end == -1)
			{
				return string.Empty;
			}

			return xmlContent.Substring(start + openingTag.Length, end - start - openingTag.Length);
		}
	}
}
