/*
 * Turns the application's key/value settings into one AppConfigData value, reading each key
 * through its own getter. Numeric settings fall back to a default when they are missing or
 * unparseable, and some are raised to a floor or clamped to a range. Boolean flags default to
 * false. The node, root certificate and signature paths are required: a missing or blank one is
 * logged as an error and raised as KeyNotFoundException, which aborts Parse. Each accepted value
 * is written to the debug log as it is read.
 */
namespace LogicModule.Engine.Runner
{
    using System;
    using System.Collections.Generic;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.Engine.Device;
    using log4net;
    using System.Collections.Specialized;

    /// <summary>
    /// Reads the settings from the app.config file.
    /// </summary>
    internal class AppConfigParser
    {
        /// <summary>
        /// Receives a debug line for each parsed value and an error line for each missing required
        /// path; the constructor rejects null, so it is never null afterwards.
        /// </summary>
        private readonly ILogger logger;

        internal AppConfigParser(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this.logger = logger;
        }

        /// <summary>
        /// Reads the settings from the app.config file.
        /// </summary>
        internal AppConfigData Parse(NameValueCollection appSettings)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            // The getters run in initializer order, so values read before a missing path are
            // already logged when it throws, and no partial result is returned. The flush timeout
            // is raised to at least 30000 after ReadValue has logged it: a configured 5000 is
            // logged as 5000 but stored as 30000, and a missing key gives 900000.
            return new AppConfigData
                   {
                       Timeout                 = this.GetTimeout(appSettings),
                       IpcTimeout              = this.GetIpcTimeout(appSettings),
                       IpcEnabled              = this.GetIpcEnabled(appSettings),
                       GdsQueueCount           = this.GetGdsQueueCount(appSettings),
                       EventQueueCount         = this.GetEventQueueCount(appSettings),
                       NodeEventsEnabled       = this.GetNodeEventsEnabled(appSettings),
                       NodeDirectory           = this.GetNodeDirectory(appSettings),
                       SchedulerActionLimit    = this.GetSchedulerActionLimit(appSettings),
                       PersistenceFlushTimeout = Math.Max(30000, this.GetPersistenceFlushTimeout(appSettings)),
                       FirstStartupSleepTime   = this.GetFirstStartupSleepTime(appSettings),
                       RootCertificatePath     = this.GetRootCertificatePath(appSettings),
                       SignatureDirectory      = this.GetSignatureDirectory(appSettings)
                   };
        }

        private string GetNodeDirectory(NameValueCollection appSettings)
        {
            // NameValueCollection returns null for an absent key, and IsNullOrWhiteSpace treats
            // that the same as an empty or blank entry.
            string nodeDir = appSettings["NodeDirectory"];
            if (string.IsNullOrWhiteSpace(nodeDir))
            {
                string message = Resources.PathToNodeDirNotInConfigFile;
                this.logger.LogError(null, message);
                throw new KeyNotFoundException(message);
            }

            return nodeDir;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Int32@)", Justification = "Result is checked when compared to the default value.")]
        private int GetTimeout(NameValueCollection appSettings)
        {
            // A failed parse, from a missing key or non-numeric text, leaves configuredTimeout at
            // 0, so the floor below also serves as the default. For example, "abc" gives 10000,
            // "5000" gives 10000 and "15000" stays 15000.
            int.TryParse(appSettings["GdsTimeout"], out var configuredTimeout);
            var timeout = Math.Max(configuredTimeout, 10000);  // 10 second minimum
            this.logger.LogDebug(null, LogMessages.TimeoutSet, timeout);
            return timeout;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Int32@)", Justification = "Result is checked when compared to the default value.")]
        private int GetIpcTimeout(NameValueCollection appSettings)
        {
            // Same pattern with a higher floor: an absent key yields 0 and then 20000, while
            // "30000" is kept.
            int.TryParse(appSettings["IpcTimeout"], out var configuredTimeout);
            var timeout = Math.Max(configuredTimeout, 20000);  // 20 second minimum
            this.logger.LogDebug(null, LogMessages.IpcTimeoutSet, timeout);
            return timeout;
        }

        private bool GetIpcEnabled(NameValueCollection appSettings)
        {
            // bool.TryParse accepts only true or false text, in any letter case, so values such as
            // 1 or yes fall back to false.
            if (!bool.TryParse(appSettings["IpcEnabled"], out var ipcEnabled))
            {
                ipcEnabled = false;
            }

            this.logger.LogDebug(null, LogMessages.IpcEnabledSet, ipcEnabled);
            return ipcEnabled;
        }

        private int GetGdsQueueCount(NameValueCollection appSettings)
        {
            // The default of 10 applies only when the key is absent or not an integer; any parsed
            // value, including zero or a negative number, is passed through.
            return this.ReadValue(appSettings,
                                  "GdsClientQueueCount",
                                  10,
                                  LogMessages.GdsQueueLength);
        }

        private int GetEventQueueCount(NameValueCollection appSettings)
        {
            return this.ReadValue(appSettings, "GraphQueueCount", 10, LogMessages.GraphQueueCount);
        }

        private bool GetNodeEventsEnabled(NameValueCollection appSettings)
        {
            // As with IpcEnabled, anything other than parseable true/false text disables node
            // events.
            if (!bool.TryParse(appSettings["NodeEventsEnabled"], out var nodeEventsEnabled))
            {
                nodeEventsEnabled = false;
            }

            this.logger.LogDebug(null, LogMessages.NodeEventsEnabledSet, nodeEventsEnabled);
            return nodeEventsEnabled;
        }

        /// <summary>
        /// Shared integer reader: it parses the key, substitutes defaultValue on failure, logs the
        /// final value with the given message format and returns it without any range check.
        /// </summary>
        private int ReadValue(NameValueCollection appSettings, string key, int defaultValue, string logMessage)
        {
            if (!int.TryParse(appSettings[key], out var value))
            {
                value = defaultValue;
            }

            this.logger.LogDebug(null, logMessage, value);
            return value;
        }

        private int GetSchedulerActionLimit(NameValueCollection appSettings)
        {
            return this.ReadValue(appSettings, "SchedulerActionLimit", 100, LogMessages.SchedulerActionLimit);
        }

        private int GetPersistenceFlushTimeout(NameValueCollection appSettings)
        {
            // The default here is 900000; Parse applies the 30000 floor afterwards.
            return this.ReadValue(appSettings, "PersistenceFlushTimeout", 900000, LogMessages.SchedulerActionLimit);
        }

        private int GetFirstStartupSleepTime(NameValueCollection appSettings)
        {
            var rawValue = appSettings["FirstStartupSleepTime"];
            int convertedValue;

            // Parsed values are clamped to 0..30000, so 45000 becomes 30000 and -5 becomes 0; an
            // absent or non-numeric value uses 10000 instead.
            if (int.TryParse(rawValue, out convertedValue))
            {
                convertedValue = Math.Max(Math.Min(convertedValue, 30000), 0);
            }
            else
            {
                convertedValue = 10000;
            }

            this.logger.LogDebug(null, LogMessages.FirstStartupSleepTimeSet, convertedValue);
            return convertedValue;
        }

        private string GetRootCertificatePath(NameValueCollection appSettings)
        {
            string path = appSettings["RootCertificatePath"];
            // Required setting: a missing or blank path logs an error and throws
            // KeyNotFoundException, so Parse produces no result.
            if (string.IsNullOrWhiteSpace(path))
            {
                string message = Resources.PathToRootCertificateNotInConfigFile;
                this.logger.LogError(null, message);
                throw new KeyNotFoundException(message);
            }

            return path;
        }

        private string GetSignatureDirectory(NameValueCollection appSettings)
        {
            var path = appSettings["SignatureDirectory"];
            // Required like the node and certificate paths; a blank value stops parsing with
            // KeyNotFoundException.
            if (string.IsNullOrWhiteSpace(path))
            {
                string message = Resources.PathToSignatureDirNotInConfigFile;
                this.logger.LogError(null, message);
                throw new KeyNotFoundException(message);
            }

            return path;
        }

        /// <summary>
        /// Plain value type that carries the parsed settings to the start-up code; the flush and
        /// IPC timeouts are consumed as milliseconds.
        /// </summary>
        internal struct AppConfigData
        {
            public int Timeout { get; set; }
            public int IpcTimeout { get; set; }
            public bool IpcEnabled { get; set; }
            public int GdsQueueCount { get; set; }
            public int EventQueueCount { get; set; }
            public bool NodeEventsEnabled { get; set; }
            public string NodeDirectory { get; set; }
            public int SchedulerActionLimit { get; set; }
            public int PersistenceFlushTimeout { get; set; }
            public int FirstStartupSleepTime { get; set; }
            public string RootCertificatePath { get; set; }
            public string SignatureDirectory { get; set; }
        }
    }
}
