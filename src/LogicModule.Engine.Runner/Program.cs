/*
 * Starts the engine: it parses positional arguments, configures logging, reads the app settings
 * and builds the GDS connection, scheduler, persistence, package loading and logic runtime
 * services. It then connects and blocks the main thread on one exit event. Restart requests, GDS
 * disconnects, Ctrl+C and IPC registration failures all set that event through SetHandle. The main
 * thread then leaves the nested using blocks, so services are disposed in reverse order of
 * creation, disconnects, and exits with code 0.
 */
namespace LogicModule.Engine.Runner
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;
    using LogicModule.Engine.Core;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.Engine.Device;
    using LogicModule.GdsClient;
    using LogicModule.ObjectModel;
    using log4net;
    using log4net.Config;
    using Fleck;
    using log4net.Core;
    using ILogger = LogicModule.Engine.Core.Interfaces.ILogger;
    using LogLevel = Fleck.LogLevel;

    internal static class Program
    {
        /// <summary>
        /// Fixed log4net configuration location; if the file is absent, it is seeded from
        /// DefaultLogName in the application base directory.
        /// </summary>
        private const string Log4NetConfigFileName = "/opt/userdata/logicengine/config/log.config.xml";
        private const string DefaultLogName = "log.config.xml";
        /// <summary>
        /// Application id used both to open the IPC connection and to identify the client over it.
        /// </summary>
        private const byte LogicEngineApplicationId = 0x0D;

        internal static void Main(string[] args)
        {
            var arguments = ParseArguments(args);
            Run(arguments);
        }

        /// <summary>
        /// Arguments are positional: host, port, log level, secure flag, user, password. Each
        /// argument that is present overrides the matching default in Arguments, and a missing
        /// trailing one keeps it.
        /// </summary>
        internal static Arguments ParseArguments(string[] args)
        {
            Arguments arguments;
            try
            {
                arguments = new Arguments();
                
                if (args.Length >= 1)
                {
                    arguments.GdsHost = args[0];
                }

                if (args.Length >= 2)
                {
                    // int.Parse throws on a non-numeric port; the catch below prints the usage
                    // text and rethrows, so start-up stops.
                    arguments.GdsPort = int.Parse(args[1], CultureInfo.InvariantCulture);
                }

                if (args.Length >= 3)
                {
                    arguments.LogLevel = args[2];
                }

                // Unlike the port, an unparseable secure flag is ignored and Secure stays false.
                if (args.Length >= 4 && bool.TryParse(args[3], out var parsedSecureBool))
                {
                    arguments.Secure = parsedSecureBool;
                }

                if (args.Length >= 5)
                {
                    arguments.User = args[4];
                }

                if (args.Length >= 6)
                {
                    arguments.Password = args[5];
                }
            }
            catch (Exception)
            {
                Console.WriteLine(LogMessages.CommandLineArgs);
                throw;
            }

            return arguments;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "SchedulerService will be disposed by NodeContext")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Let's what can be done later.")]
        internal static void Run(Arguments arguments)
        {
            // Invariant culture keeps number and date formatting on this thread independent of the
            // host locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            // log4net must be configured before SetUpFleckLogger, which reads the Fleck logger's
            // enabled levels from it.
            SetUpLog4Net(Log4NetConfigFileName);

            SetUpFleckLogger();

            // The log level text is matched against GdsLogLevel names regardless of case; an
            // unknown name makes Enum.Parse throw before any connection is created.
            var logger = new Logger { LogLevel = (GdsLogLevel)Enum.Parse(typeof(GdsLogLevel), arguments.LogLevel, true) };
            using (var logicEngineLogger = new LoggerAdapter(logger))
            using (IGdsConnection gdsConnection = new GdsConnection(logger))
            {
                var appConfig = new AppConfigParser(logicEngineLogger);
                // Throws if a required path setting is missing, which leaves the using blocks and
                // disposes the connection and the logger adapter.
                var appConfigData = appConfig.Parse(ConfigurationManager.AppSettings);

                var gdsClientProtocol = new GdsClientProtocol(logger, gdsConnection, "LogicEngine", appConfigData.GdsQueueCount);
                logger.SetGdsProtocol(gdsClientProtocol);
                // Nested using blocks dispose the services in reverse order: updater, runtime,
                // package loader, GDS service, then scheduler.
                using (var schedulerService = new SchedulerService(logicEngineLogger, appConfigData.SchedulerActionLimit))
                using (var gdsService = new GdsService(gdsClientProtocol, logicEngineLogger, TimeSpan.FromMilliseconds(appConfigData.PersistenceFlushTimeout), appConfigData.Timeout))
                {
                    var nodeContextFactory = CreateNodeContextFactory(schedulerService, gdsService, appConfigData);
                    var filePersistenceService = new FilePersistenceService(logicEngineLogger);
                    using (var packageLoader = new NodePackageLoader(logicEngineLogger, filePersistenceService, appConfigData.NodeDirectory, appConfigData.RootCertificatePath, appConfigData.SignatureDirectory))
                    using (var logicRuntime = new LogicRuntime(nodeContextFactory, logicEngineLogger, packageLoader, gdsService, appConfigData.EventQueueCount, appConfigData.NodeEventsEnabled))
                    using (var logicRuntimeUpdater = new LogicRuntimeUpdater(gdsClientProtocol, logicRuntime, filePersistenceService, packageLoader, logicEngineLogger, appConfigData.FirstStartupSleepTime))
                    {
                        // Hands the updater the GDS service's cache-clearing method as a delegate.
                        logicRuntimeUpdater.ClearCacheMethod = gdsService.ClearCache;

                        // Single manual-reset exit signal: once any handler sets it, it stays set,
                        // so later SetHandle calls do nothing further and the waits below return
                        // at once.
                        var exitHandle = new ManualResetEvent(false);

                        logicRuntimeUpdater.RestartRequired += (sender, args) =>
                        {
                            logger.LogGdsSyslog(LogMessages.Restarting);
                            SetHandle(exitHandle, logicEngineLogger, LogMessages.Restarting);
                        };

                        gdsConnection.Disconnected += (sender, args) => SetHandle(exitHandle, logicEngineLogger, LogMessages.GdsDisconnect);
                
                        Console.CancelKeyPress += (sender, args) =>
                        {
                            // Let the main thread stop the engine: unregister, dispose and disconnect.
                            args.Cancel = true;
                            SetHandle(exitHandle, logicEngineLogger, LogMessages.CancelKeyPressed);
                        };

                        gdsClientProtocol.Registered += (sender, args) => logger.LogGdsSyslog(LogMessages.LogicEngineStarted);

                        // The handlers are attached before connecting, so a Registered or
                        // Disconnected event raised during or right after the connection is not
                        // missed.
                        gdsConnection.Connect(arguments.GdsHost, arguments.GdsPort, arguments.Secure, arguments.User, arguments.Password);

                        logger.LogInfo(LogMessages.EndProgram);

                        // With IPC enabled, the engine registers with the IPC server before
                        // waiting and unregisters only after the exit signal.
                        if (appConfigData.IpcEnabled)
                        {
                            using (var ipcClient = new IpcClient(new IpcConnection(LogicEngineApplicationId), LogicEngineApplicationId))
                            {
                                SetupIpcClient(ipcClient, exitHandle, logicEngineLogger, appConfigData);
                                // Blocks the main thread until a restart, disconnect, cancel or
                                // IPC failure sets the handle.
                                exitHandle.WaitOne();
                                ipcClient.Unregister();
                            }
                        }
                        else
                        {
                            exitHandle.WaitOne();
                        }
                    }
                }

                // Runs after all inner services are disposed; Environment.Exit then ends the
                // process with code 0, whichever event triggered the shutdown.
                gdsConnection.Disconnect();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Registers interface-to-type mappings, some with constructor arguments. The type and
        /// editor services take no arguments, the scheduler proxy gets the shared scheduler, and
        /// the data point and persistence proxies get the GDS adapter and the configured timeout.
        /// </summary>
        internal static NodeContextFactory CreateNodeContextFactory(ISchedulerService schedulerService, IGdsAdapter gdsAdapter, AppConfigParser.AppConfigData appConfigData)
        {
            NodeContextFactory nodeContextFactory = null;
            try
            {
                var timeOut = appConfigData.Timeout;
                nodeContextFactory = new NodeContextFactory();
                nodeContextFactory.RegisterServiceCreator(typeof(ITypeService), typeof(TypeService));
                nodeContextFactory.RegisterServiceCreator(typeof(ISchedulerService), typeof(Core.Proxies.SchedulerDomainProxy), new object[] { schedulerService });
                nodeContextFactory.RegisterServiceCreator(typeof(IDataPointService), typeof(Core.Proxies.DataPointDomainProxy), new object[] { gdsAdapter, timeOut });
                nodeContextFactory.RegisterServiceCreator(typeof(IEditorService), typeof(Core.Proxies.NullEditorService));
                nodeContextFactory.RegisterServiceCreator(typeof(IPersistenceService), typeof(Core.Proxies.PersistenceService), new object[]{ gdsAdapter, timeOut });
            }
            catch (Exception)
            {
                // A failed registration disposes the partly set-up factory before rethrowing, so
                // the caller never receives it; the null-conditional call covers a failing
                // constructor.
                nodeContextFactory?.Dispose();
                throw;
            }

            return nodeContextFactory;
        }

        internal static void SetUpLog4Net(string log4NetConfigFileName)
        {
            // If the file is missing, its directory is created as needed and the default config
            // beside the executable is copied in. ConfigureAndWatch then reloads the settings
            // whenever that file changes.
            var log4NetConfigFile = new FileInfo(log4NetConfigFileName);
            if (!log4NetConfigFile.Exists)
            {
                if (!log4NetConfigFile.Directory.Exists)
                {
                    log4NetConfigFile.Directory.Create();
                }

                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultLogName), log4NetConfigFile.FullName);
            }

            XmlConfigurator.ConfigureAndWatch(log4NetConfigFile);
        }

        private static void SetUpFleckLogger()
        {
            // Fleck messages are forwarded to the log4net logger named Fleck, and logMapping
            // translates each Fleck level into a log4net level.
            var fleckLog = LogManager.GetLogger("Fleck");
            var logMapping = new Dictionary<LogLevel, log4net.Core.Level>
                        {
                            { LogLevel.Debug, log4net.Core.Level.Debug },
                            { LogLevel.Info, log4net.Core.Level.Info },
                            { LogLevel.Warn, log4net.Core.Level.Warn },
                            { LogLevel.Error, log4net.Core.Level.Error }
                        };
            FleckLog.LogAction = (level, message, exception) => fleckLog.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, logMapping[level], message, exception);

            // Fleck's own threshold is set to the most verbose level that log4net has enabled for
            // that logger, so Fleck skips messages log4net would discard.
            if (fleckLog.IsDebugEnabled)
            {
                FleckLog.Level = LogLevel.Debug;
            }
            else if (fleckLog.IsInfoEnabled)
            {
                FleckLog.Level = LogLevel.Info;
            }
            else if (fleckLog.IsWarnEnabled)
            {
                FleckLog.Level = LogLevel.Warn;
            }
            else if (fleckLog.IsErrorEnabled || fleckLog.IsFatalEnabled)
            {
                FleckLog.Level = LogLevel.Error;
            }
            else
            {
                // With every level off, a no-op action replaces the forwarder, so nothing from
                // Fleck is logged.
                FleckLog.Level = LogLevel.Error;
                FleckLog.LogAction = (level, message, exception) => { };
            }
        }

        /// <summary>
        /// Registers with the IPC server and waits up to IpcTimeout milliseconds for the reply. An
        /// error reply or no reply sets the exit handle; otherwise the status Ok is reported.
        /// </summary>
        private static void SetupIpcClient(IpcClient ipcClient, EventWaitHandle exitHandle, ILogger logger, AppConfigParser.AppConfigData appConfigData)
        {
            using (var wait = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                // The heartbeat and error handlers stay attached for the client's lifetime; each
                // heartbeat request is answered immediately.
                ipcClient.HeartbeatRequested += (sender, eventArgs) =>
                {
                    ipcClient.HeartbeatResponse();
                    logger.LogDebug(null, LogMessages.Heartbeat);
                };
                ipcClient.ErrorOccurred += (sender, args) =>
                {
                    logger.LogError(null, args.Exception.ToString());
                };
                // Both branches release the waiting thread; only an error reply also signals exit.
                EventHandler<ResponseEventArgs> registerResponse = (sender, eventArgs) =>
                {
                    if (eventArgs.Response == IpcResponse.Ok)
                    {
                        wait.Set();
                    }
                    else
                    {
                        SetHandle(exitHandle, logger, LogMessages.IpcServerErrorResponse);
                        wait.Set();
                    }
                };
                ipcClient.ResponseReceived += registerResponse;
                ipcClient.Register();
                if (!wait.WaitOne(appConfigData.IpcTimeout))
                {
                    SetHandle(exitHandle, logger, LogMessages.IpcServerNotResponding);
                }

                // Detached before wait is disposed at the end of the using block, so a late reply
                // cannot set a disposed handle.
                ipcClient.ResponseReceived -= registerResponse;
                // WaitOne(0) only tests, without blocking, whether exit was already requested, so
                // status is reported only after a successful registration.
                if (!exitHandle.WaitOne(0))
                {
                    ipcClient.ReportStatus(IpcStatus.Ok);
                    logger.LogInfo(null, LogMessages.IpcServerRegistered);
                }
            }
        }

        /// <summary>
        /// Logs the reason at info level, then sets the handle; setting an already-set manual-reset
        /// event has no further effect.
        /// </summary>
        private static void SetHandle(EventWaitHandle handle, ILogger logger, string message)
        {
            logger.LogInfo(null, message);
            handle.Set();
        }
    }
}
