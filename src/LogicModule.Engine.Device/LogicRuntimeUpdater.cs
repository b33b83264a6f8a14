/*
 * Keeps the logic runtime in step with the configuration held by GDS. On registration or a
 * configuration change it fetches a few device values, adjusts the log level from the syslog
 * severity, then fetches the "logic" configuration path. It parses the root document, updates the
 * node list, unloads old logic, refreshes licenses, loads the graphs and starts the runtime
 * groups. Connection state events set a ready flag and an event that can hold that final startup
 * back. The constructor also installs callbacks that let GDS query node states, loaded nodes and
 * node packages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using LogicModule.Engine.Core;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.Engine.Core.LogicPageModel;
using LogicModule.GdsClient;
using Location = LogicModule.Engine.Core.Interfaces.Location;
using ILogger = LogicModule.Engine.Core.Interfaces.ILogger;
using System.Threading.Tasks;
using System.Globalization;

namespace LogicModule.Engine.Device
{
    public sealed class LogicRuntimeUpdater : IDisposable
    {
        private readonly IGdsClientProtocol gdsProtocol;
        private readonly ILogicRuntime runtime;
        private readonly IFilePersistenceService persistence;
        private readonly INodePackageLoader nodeLoader;
        private readonly ILogger logger;
        /// <summary>
        /// Replaced on each device value fetch and handed to OpenRootDocument, so the root document
        /// is opened with the most recently received values.
        /// </summary>
        private IDictionary<string, string> deviceConfigValues;
        /// <summary>
        /// Cleared after the first startup delay, so the grace sleep happens once per instance and
        /// only on a run that has at least one graph to start.
        /// </summary>
        private bool firstRun;
        /// <summary>
        /// Milliseconds, passed directly to Thread.Sleep.
        /// </summary>
        private readonly int firstStartupSleepTime;
        /// <summary>
        /// Starts true, so a load waits for the connection only after a TryingToConnect state has
        /// been seen and before ConnectedToGds follows it.
        /// </summary>
        private bool gdsConfigIsReady;
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne; a Set that arrives before the wait is kept
        /// and lets the next wait return at once.
        /// </summary>
        private readonly AutoResetEvent gdsConfigIsReadyEvent;
        /// <summary>
        /// Keyed by container id without its trailing "-suffix"; if a fetch fails, the previous
        /// dictionary is kept.
        /// </summary>
        private IDictionary<string, License> licenses;

        public LogicRuntimeUpdater(
            IGdsClientProtocol gdsProtocol,
            ILogicRuntime runtime,
            IFilePersistenceService persistence,
            INodePackageLoader nodeLoader,
            ILogger logger,
            int firstStartupSleepTime)
        {
            if (gdsProtocol == null) throw new ArgumentNullException("gdsProtocol");
            if (runtime == null) throw new ArgumentNullException("runtime");
            if (persistence == null) throw new ArgumentNullException("persistence");
            if (nodeLoader == null) throw new ArgumentNullException("nodeLoader");
            if (logger == null) throw new ArgumentNullException("logger");

            this.runtime = runtime;
            this.nodeLoader = nodeLoader;
            this.persistence = persistence;
            this.logger = logger;
            this.gdsProtocol = gdsProtocol;
            deviceConfigValues = new Dictionary<string, string>();
            firstRun = true;
            this.firstStartupSleepTime = firstStartupSleepTime;
            gdsConfigIsReady = true;
            gdsConfigIsReadyEvent = new AutoResetEvent(false);

            // Preload as much as possible when registered since GDS could have deleted our configuration
            this.gdsProtocol.Registered += RequestConfigurationOnRegister;

            // Reconfigure runtime when GDS tells us our configuration has been updated
            this.gdsProtocol.ConfigurationChanged += RequestConfigurationOnChange;

            this.gdsProtocol.LoggingChanged += OnLoggingChanged;

            this.gdsProtocol.StateChanged += OnStateChanged;

            // A no-op default lets OnConfigurationReceived call this without a null check, so
            // anything assigned later must not be null.
            ClearCacheMethod = () => { };
            licenses = new Dictionary<string, License>();

            // Runs once here, so the GDS query callbacks always read the current runtime and node
            // loader state.
            ConfigureGdsProtocolFunctions();
        }

        /// <summary>
        /// Raised when RemoveAllLogicGraphs reports that a restart is needed, or when a load is
        /// asked to reload the engine.
        /// </summary>
        public event EventHandler RestartRequired;

        /// <summary>
        /// Invoked after old logic has been unloaded and before licenses and graphs are loaded.
        /// </summary>
        public Action ClearCacheMethod { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With no finalizer, this is reached only through Dispose(), so disposing is always true;
        /// unsubscribing stops later GDS events from starting new loads.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                gdsConfigIsReadyEvent.Dispose();

                if (gdsProtocol != null)
                {
                    gdsProtocol.Registered -= RequestConfigurationOnRegister;
                    gdsProtocol.ConfigurationChanged -= RequestConfigurationOnChange;
                    gdsProtocol.LoggingChanged -= OnLoggingChanged;
                    gdsProtocol.StateChanged -= OnStateChanged;
                }
            }
        }

        /// <summary>
        /// Registration is handled like a configuration change, so a fresh registration reloads
        /// everything from GDS.
        /// </summary>
        private void RequestConfigurationOnRegister(object sender, EventArgs eventArgs)
        {
            RequestConfigurationOnChange(sender, eventArgs);
        }

        /// <summary>
        /// The level is applied whenever SyslogSeverity parses, so "4" gives Warning, and a value
        /// outside 0–7 such as "9" sets LogLevel.None. OnLoggingChanged would ignore that value.
        /// The values are stored before the "logic" request, so parsing uses them.
        /// </summary>
        private void OnDeviceConfigValuesReceived(IDictionary<string, string> values)
        {
            string syslog;
            int syslogValue;
            if (values.TryGetValue("SyslogSeverity", out syslog) && int.TryParse(syslog, out syslogValue))
            {
                LogLevel logLevel = logger.LogLevel;
                LogLevel newLogLevel = GetLogLevelFromSyslogSeverity(syslogValue);
                if (logLevel != newLogLevel)
                {
                    logger.LogLevel = newLogLevel;
                }
            }

            deviceConfigValues = values;
            // The continuation runs only on success, so a faulted or cancelled request ends the
            // chain quietly. reloadEngine is false on this path.
            gdsProtocol.GetAppConfigurationAsync("logic").ContinueWith(task => OnConfigurationReceived(task.Result, false), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void RequestConfigurationOnChange(object sender, EventArgs eventArgs)
        {
            // Only these three keys are requested; they become deviceConfigValues for the root
            // document.
            gdsProtocol.GetDeviceConfigValuesAsync(new[] { "AppDeviceName", "DeviceName", "SyslogSeverity" }).ContinueWith(
                task => OnDeviceConfigValuesReceived(task.Result),
                TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Runs the load pipeline in a fixed order. Each guarded step reports failure to GDS
        /// through RunSafely and stops the pipeline, so later steps never run against a half-parsed
        /// configuration.
        /// </summary>
        private void OnConfigurationReceived(string configurationPath, bool reloadEngine)
        {
            logger.LogInfo(null, Resources.ConfigurationUpdateEvent, reloadEngine);

            // A missing path or a missing "roots" subdirectory counts as "no logic". Everything
            // loaded is removed, and an empty success is reported, not an error.
            if (string.IsNullOrEmpty(configurationPath) || !Directory.Exists(Path.Combine(configurationPath, "roots")))
            {
                UnloadLogic(null);
                gdsProtocol.ReportConfigurationState(true, string.Empty);
                gdsProtocol.LoadedTime = null;
                logger.LogInfo(null, Resources.LogicRuntimeUpdater);
                return;
            }

            List<Tuple<string, string, int>> graphPaths = null;
            IDictionary<int, IEnumerable<string>> filesPerAppDomain = null;
            List<NodePackageData> nodePackages = null;

            // The filter result is only logged, so a slow or failed filter request does not stop
            // the load.
            SetEventFilter();

            // Parsing comes before UpdateNodeList so the loader sees the new packages. Unloading
            // comes after parsing so the new per-group file lists can be passed in. UnloadLogic
            // also returns false when a restart is needed, which ends the load there.
            if (!RunSafely(() => nodePackages = ParseConfiguration(configurationPath, out graphPaths, out filesPerAppDomain), Resources.ConfigurationParseFailed)) return;
            if (!RunSafely(() => nodeLoader.UpdateNodeList(nodePackages), Resources.ConfigurationLoadNodesFailed)) return;
            if (!UnloadLogic(filesPerAppDomain)) return;
            ClearCacheMethod();
            // Comes after UpdateNodeList, because it marks the loader's current containers. It
            // also comes before LoadGraphs, because LoadGraphs skips graphs that use packages
            // marked invalid.
            UpdateLicenses();

            int graphCount = 0;
            int nodeCount = 0;
            if (RunSafely(() => LoadGraphs(graphPaths, out graphCount, out nodeCount), Resources.ConfigurationLoadGraphsFailed))
            {
                gdsProtocol.ReportConfigurationState(true, string.Empty);
                // nodePackages.Count counts every package entry read from the root document, not
                // only the packages used by loaded graphs.
                logger.LogInfo(null, Resources.ConfigurationDataLoaded, graphCount, nodeCount, nodePackages.Count);
            }
            else
            {
                // Graphs added before the failure stay unstarted.
                graphCount = 0;
            }

            // Raised even after a successful load when the caller asks for an engine reload.
            if (reloadEngine)
            {
                OnRestartRequired();
            }

            // Don't startup graphs if no graphs were loaded.
            if (graphCount == 0)
            {
                // A load where every graph was skipped, for example for license reasons, has
                // already reported success, but it ends here without starting anything.
                gdsProtocol.LoadedTime = null;
                return;
            }

            // HACK: Tunneling client gets configuration prior to client establishing connection.
            // In order for nodes to get the GDS connections tied up before starting operations, do this:
            // 1. Send configuration result for logic to GDS (done above when nodes were successfully loaded)
            // 2. Sleep for a grace period, allowing tunneling client to reconnect. 
            // (2.1. If Har is started at the same time as client, this gives the tunneling client time to start up in the first place too).
            // 3. Start logic, which require connections to GGSs.
            if (firstRun)
            {
                logger.LogInfo(null, "Delaying startup of logic nodes by {0} milliseconds to allow tunneling client to establish a connection first.", firstStartupSleepTime);
                Thread.Sleep(firstStartupSleepTime);
                firstRun = false;
            }

            // This is done to wait for GDS connections to be ready. Only matters for tunneling clients who don't get notified when their application start and stop.
            if (gdsConfigIsReady == false)
            {
                // The wait result is ignored, so after the timeout startup goes ahead even if the
                // connection was never confirmed.
                gdsConfigIsReadyEvent.WaitOne(120000); // 2 minutes timeout. Should be within 1 second but it's always possible devices are slow. 
            }
            
            // Now the node connections are ready and previous configuration (if any) have been unloaded. Start up logic.
            runtime.StartupGraphRuntimeGroups();

            // We're done.
            gdsProtocol.LoadedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns false when removal threw (already reported through RunSafely) or when the
        /// runtime needs a restart (RestartRequired has been raised). Either way the caller must
        /// not go on loading.
        /// </summary>
        private bool UnloadLogic(IDictionary<int, IEnumerable<string>> filesPerAppDomain = null)
        {
            bool isRestartRequired = false;

            if (!RunSafely(() => isRestartRequired = runtime.RemoveAllLogicGraphs(filesPerAppDomain), Resources.ConfigurationCleanupFailed)) return false;
            if (isRestartRequired)
            {
                OnRestartRequired();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes and then reads licenses synchronously, then recomputes LicenseValid for every
        /// container the loader holds. Only AggregateException is caught here; any other exception
        /// leaves this method and is not reported through RunSafely.
        /// </summary>
        private void UpdateLicenses()
        {
            try
            {
                using (var task = gdsProtocol.RefreshLicenses())
                {
                    task.Wait();
                    if (!task.Result)
                    {
                        logger.LogInfo(null, "Unable to refresh licenses.");
                    }
                }

                using (var task = gdsProtocol.GetLicenses())
                {
                    task.Wait();
                    licenses = task.Result;
                }
            }
            catch (AggregateException e)
            {
                // Cancelled requests are logged as information, other failures as errors. In both
                // cases the old licenses dictionary is used below.
                if (e.GetBaseException() is TaskCanceledException)
                {
                    logger.LogInfo(null, "Failed to get licenses.");
                }
                else
                {
                    logger.LogError(null, "Exception: " + e);
                }
            }

            foreach (var nodePackageData in nodeLoader.NodeContainers.Values)
            {
                // Reset first, so a package that was invalid in an earlier load can become valid
                // again.
                nodePackageData.LicenseValid = true;

                if (nodePackageData.License == LicenseModel.None)
                {
                    continue;
                }

                // Licenses are looked up without the version suffix; for example "Pkg-1.2" looks
                // up "Pkg".
                string container = TrimVersion(nodePackageData.FileContainerId);
                License license;
                if (!licenses.TryGetValue(container, out license))
                {
                    logger.LogWarning(null, Resources.LicenseMissing, container);
                    nodePackageData.LicenseValid = false;
                    continue;
                }
                
                // A null ValidTo means no expiry check, and LicenseDate is left as it was.
                if (license.ValidTo != null)
                {
                    nodePackageData.LicenseDate = license.ValidTo.Value;
                    // Compared with local time. A license whose ValidTo is earlier than now marks
                    // the package invalid but still records the date.
                    if (license.ValidTo.Value < DateTime.Now)
                    {
                        logger.LogWarning(null, Resources.LicenseExpired, container, license.ValidTo?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        nodePackageData.LicenseValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the persistence base path, so LoadGraphs' later OpenGraphDocument calls resolve
        /// against this configuration. Then reads the whole root document through two callbacks:
        /// one per node package and one per graph file.
        /// </summary>
        private List<NodePackageData> ParseConfiguration(
            string configurationPath,
            out List<Tuple<string, string, int>> logicGraphPaths,
            out IDictionary<int, IEnumerable<string>> filesPerAppDomain)
        {
            persistence.SetBasePath(configurationPath);

            List<NodePackageData> nodePackages = new List<NodePackageData>();

            List<Tuple<string, string, int>> graphPaths = new List<Tuple<string, string, int>>();

            TextReader rootFile = persistence.OpenRootDocument(deviceConfigValues);

            IDictionary<int, IEnumerable<string>> filesPerGraphRuntimeGroup = new Dictionary<int, IEnumerable<string>>();

            using (RootDocumentParser parser = new RootDocumentParser(
                rootFile,
                (path, fileId, appDomains) =>
                    {
                        // A package listed for groups 1 and 2 with file id "A" adds "A" to both
                        // groups, giving {1: [A], 2: [A]}.
                        nodePackages.Add(new NodePackageData(fileId, path));
                        foreach (var runtimeGroup in appDomains)
                        {
                            IEnumerable<string> files;
                            if (!filesPerGraphRuntimeGroup.TryGetValue(runtimeGroup, out files))
                            {
                                files = new List<string>();
                                filesPerGraphRuntimeGroup.Add(runtimeGroup, files);
                            }

                            ((List<string>)files).Add(fileId);
                        }
                    },
                (path, hash, appDomainId) => graphPaths.Add(new Tuple<string, string, int>(path, hash, appDomainId))))
            {
                // Read the entire root document.
                parser.Parse();
            }

            logicGraphPaths = graphPaths;
            filesPerAppDomain = filesPerGraphRuntimeGroup;

            return nodePackages;
        }

        /// <summary>
        /// Waits at most 10 seconds. A timeout is logged and the load continues. Only
        /// GdsServerException and AggregateException are caught; other exceptions leave this
        /// method.
        /// </summary>
        private void SetEventFilter()
        {
            logger.LogDebug(null, Resources.BeforeEventFilter);
            try
            {
            bool wait = gdsProtocol.SetEventTypeAsync(EventType.RequestResponse).Wait(TimeSpan.FromSeconds(10));
            logger.LogDebug(null, wait ? Resources.AfterEventFilter : Resources.EventFilterTimeout);
            }
            catch (Exception e) when (e is GdsServerException || e is AggregateException)
            {
                logger.LogDebug(null, Resources.EventFilterError);
            }
        }

        /// <summary>
        /// Opens and parses each graph file in turn, skips files that use an invalid license, and
        /// adds the rest to the runtime. An exception stops the loop, and RunSafely in the caller
        /// reports it.
        /// </summary>
        private void LoadGraphs(IEnumerable<Tuple<string, string, int>> logicGraphPaths, out int graphCount, out int nodeCount)
        {
            graphCount = 0;
            nodeCount = 0;

            foreach (Tuple<string, string, int> path in logicGraphPaths)
            {
                List<LogicGraph> logicGraphs = new List<LogicGraph>();

                TextReader graphFile = null;
                try
                {
                    int appDomainId = path.Item3;
                    graphFile = persistence.OpenGraphDocument(path.Item1);

                    using (var parser = new GraphFileParser(
                        graphFile,
                        () =>
                        {
                            // The factory runs once per graph found in the file, so one file can
                            // give several graphs, all tagged with this tuple's app domain id.
                            LogicGraph graph = new LogicGraph { AppDomainId = appDomainId };
                            logicGraphs.Add(graph);
                            // The four delegates take, in order: node additions, port connections,
                            // the page name and the page id.
                            return new Tuple<Action<string, NodeDescription>, Action<NodePort, NodePort>, Action<string>, Action<string>>(
                                graph.Add,
                                graph.Add,
                                page => graph.PageName = page,
                                pageId => graph.PageId = pageId);
                        }))
                    {
                        // ReSharper disable once RedundantAssignment graphFile is disposed in parser
                        graphFile = null;
                        parser.ParseGraphs();
                    }

                    // Check licenses of all packages/nodes used in graph
                    var missingLicense = false;
                    // Any node whose package is known and marked invalid rejects every graph in
                    // this file. Nodes whose FileId is not in NodeContainers do not block loading.
                    foreach (var logicGraph in logicGraphs)
                    {
                        foreach (var nodeDescription in logicGraph.NodeDescriptions)
                        {
                            NodePackageData nodePackageData;
                            if (nodeLoader.NodeContainers.TryGetValue(nodeDescription.Value.FileId, out nodePackageData) && !nodePackageData.LicenseValid)
                            {
                                missingLicense = true;
                                break;
                            }
                        }

                        if (missingLicense)
                        {
                            break;
                        }
                    }
                    if (missingLicense)
                    {
                        // missingLicense can only be set when at least one graph was parsed, so
                        // First() always has an element here.
                        logger.LogWarning(null, Resources.LoadingGraphLicensesMissing, path.Item1, logicGraphs.First().PageName);
                        continue;
                    }

                    // Counted before AddLogicGraphs. If that call throws, the caller resets
                    // graphCount to 0 anyway.
                    graphCount += logicGraphs.Count;
                    nodeCount += logicGraphs.Sum(graph => graph.NodeDescriptions.Count);

                    runtime.AddLogicGraphs(logicGraphs);
                }
                finally
                {
                    // Non-null only if a failure happened before the parser took the reader, for
                    // example in the parser constructor.
                    if (graphFile != null)
                    {
                        graphFile.Dispose();
                    }
                }
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification =
                "A uncaught exception would stop the WebSocket receive thread, and prevent state reporting to GDS/GPA")]
        private bool RunSafely(Action action, string errorMessage)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                string message = string.Format(CultureInfo.InvariantCulture, errorMessage, ex.Message);
                gdsProtocol.ReportConfigurationState(false, message);
                gdsProtocol.LoadedTime = null;
                logger.LogError(null, Resources.ConfigurationLoadCausedException, ex);
                return false;
            }

            return true;
        }

        private void OnRestartRequired()
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            EventHandler handler = RestartRequired;
            if (handler != null)
            {
                logger.LogInfo(null, Resources.RestartRequiredInfo);
                handler(this, EventArgs.Empty);
            }
            else
            {
                // With no subscriber, the restart request is only logged, and callers still stop
                // their load.
                logger.LogError(null, Resources.OnRestartRequiredError);
            }
        }

        private void ConfigureGdsProtocolFunctions()
        {
            gdsProtocol.GetNodeStatesFunction = () => runtime.GetNodeStates();

            // Counts runtimes per node name; three runtimes of "X" and one of "Y" give [{Key=X,
            // Value=3}, {Key=Y, Value=1}].
            gdsProtocol.GetLoadedNodesFunction = () =>
                {
                    var dictionary = new Dictionary<string, int>();

                    foreach (var nodeFullName in runtime.NodeRuntimes.Select(r => r.NodeFullName))
                    {
                        int count;
                        dictionary.TryGetValue(nodeFullName, out count);
                        dictionary[nodeFullName] = count + 1;
                    }

                    return dictionary.Select(kvp => new { kvp.Key, kvp.Value }).Cast<object>().ToList();
                };

            gdsProtocol.GetNodePackagesFunction = () =>
                {
                    List<object> result = new List<object>();
                    foreach (NodePackageData nodePackageData in nodeLoader.NodeContainers.Values)
                    {
                        // Packages whose Nodes was never set are left out of the listing.
                        if (nodePackageData.Nodes != null)
                        {
                            result.Add(new
                                           {
                                               FileContainerId = nodePackageData.FileContainerId,
                                               Nodes = nodePackageData.Nodes.Select(key => TrimVersion(key)),
                                               DeveloperList = nodePackageData.DeveloperInfo ?? new Dictionary<string, string>(),
                                               LicenseInfo = new
                                                                 {
                                                                     License = nodePackageData.License != LicenseModel.None,
                                                                     IsValid = nodePackageData.LicenseValid,
                                                                     Date = nodePackageData.LicenseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? ""
                                                                 }
                                           });
                        }
                    }
                    return result;
                };
        }

        /// <summary>
        /// Only TryingToConnect and ConnectedToGds change anything; every other state is ignored.
        /// </summary>
        private void OnStateChanged(object sender, StateChangeEventArgs stateChangeEventArgs)
        {
            switch (stateChangeEventArgs.State)
            {
                case StateChange.TryingToConnect:
                    gdsConfigIsReady = false;
                    gdsConfigIsReadyEvent.Reset();
                    break;
                case StateChange.ConnectedToGds:
                    gdsConfigIsReady = true;
                    gdsConfigIsReadyEvent.Set();
                    break;
            }
        }

        /// <summary>
        /// Maps syslog severities 0–7 onto four levels. Any other number gives LogLevel.None.
        /// </summary>
        private static LogLevel GetLogLevelFromSyslogSeverity(int severity)
        {
            switch (severity)
            {
                case 0: //Emergency
                case 1: //Alert
                case 2: //Critical
                case 3: //Error
                    return LogLevel.Error;
                case 4: //Warning
                    return LogLevel.Warning;
                case 5: //Notice
                case 6: //Informational
                    return LogLevel.Information;
                case 7: //Debug
                    return LogLevel.Debug;
                default:
                    return LogLevel.None;
            }
        }

        private void OnLoggingChanged(object sender, LoggingChangeEventArgs loggingChangeEventArgs)
        {
            var logLevel = GetLogLevelFromSyslogSeverity(loggingChangeEventArgs.LogLevel);
            // Out-of-range severities are ignored here, so this path can never set LogLevel.None.
            if (logLevel != LogLevel.None)
            {
                logger.LogLevel = logLevel;
            }
        }

        /// <summary>
        /// Cuts at the last '-'. "a-b-1.0" becomes "a-b", while "abc" and "-x" (no dash, or a dash
        /// only at position 0) come back unchanged.
        /// </summary>
        private static string TrimVersion(string s)
        {
            var pos = s.LastIndexOf('-');
            if (pos <= 0)
            {
                return s;
            }
            return s.Substring(0, pos);
        }
    }
}
