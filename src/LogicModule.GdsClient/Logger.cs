/*
 * Writes each log message to a log4net logger named "GdsClient" and, once SetGdsProtocol has
 * supplied a protocol, also forwards it to GDS. Forwarding is filtered by LogLevel, and a failure
 * to forward is written to the local log instead of being thrown.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using log4net;

    public class Logger : ILogger
    {
        private readonly ILog logger;

        private IGdsClientProtocol gdsClientProtocol;

        public Logger()
        {
            // Info (6) forwards Info, Warn, Error and Crash to GDS, but not Verbose (7).
            this.LogLevel = GdsLogLevel.Info;
            this.logger = LogManager.GetLogger("GdsClient");
        }

        public GdsLogLevel LogLevel { get; set; }

        /// <summary>
        /// Until this is called, messages go only to the local log4net logger.
        /// </summary>
        public void SetGdsProtocol(IGdsClientProtocol clientProtocol)
        {
            this.gdsClientProtocol = clientProtocol;
        }

        public void LogInfo(string message)
        {
            // The single-argument overloads always log locally as well.
            this.LogInfo(message, true);
        }

        public void LogInfo(string message, bool local)
        {
            this.Print(Resources.LevelInfo + message, GdsLogLevel.Info);

            if (local)
            {
                this.logger.Info(message);
            }
        }

        public void LogError(string message)
        {
            this.LogError(message, true);
        }

        public void LogError(string message, bool local)
        {
            this.Print(Resources.LevelError + message, GdsLogLevel.Error);

            if (local)
            {
                this.logger.Error(message);
            }
        }

        public void LogDebug(string message)
        {
            this.LogDebug(message, true);
        }

        public void LogDebug(string message, bool local)
        {
            this.logger.Debug(message);
        }

        public void LogWarning(string message)
        {
            this.LogWarning(message, true);
        }

        public void LogWarning(string message, bool local)
        {
            this.Print(Resources.LevelWarning + message, GdsLogLevel.Warn);

            if (local)
            {
                this.logger.Warn(message);
            }
        }

        public void LogCrash(string message)
        {
            this.LogCrash(message, true);
        }

        public void LogCrash(string message, bool local)
        {
            this.Print(Resources.LevelError + message, GdsLogLevel.Crash);

            if (local)
            {
                this.logger.Fatal(message);
            }
        }

        public void LogVerbose(string message)
        {
            this.LogVerbose(message, true);
        }

        public void LogVerbose(string message, bool local)
        {
            this.Print(Resources.LevelDebug + message, GdsLogLevel.Verbose);

            if (local)
            {
                this.logger.Debug(message);
            }
        }
    
        /// <summary>
        /// This call skips the LogLevel filter, has no try/catch, and passes true for the syslog
        /// flag.
        /// </summary>
        public void LogGdsSyslog(string message)
        {
            this.gdsClientProtocol?.Log(GdsLogLevel.Info, message, true);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Failure to log to GDS should not crash the application. We catch this exception and log it to a file.")]
        private void Print(string message, GdsLogLevel level)
        {
            // The comparison uses the enum's numbers, where a lower value is more severe: LogLevel
            // Warn (4) forwards Error (3) and Crash (1), but not Info (6).
            if (this.LogLevel >= level && this.gdsClientProtocol != null)
            {
                try
                {
                    this.gdsClientProtocol.Log(level, message);
                }
                catch (Exception ex)
                {
                    // The failed message goes to the local log at error level, and the exception
                    // details only at debug level.
                    this.logger.ErrorFormat("Unable to log message to gds log: {0}", message);
                    this.logger.Debug("Unable to log message to gds log:", ex);
                }
            }
        }
    }
}
