using System;
using System.Globalization;
using LogicModule.Engine.Core;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.GdsClient;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using ILogger = LogicModule.Engine.Core.Interfaces.ILogger;

namespace LogicModule.Engine.Device
{
	/// <summary>
	/// A LoggerAdapter forwards the engine's log messages to the GDS client logger
	/// and to log4net, keeping the log levels of both in sync.
	/// </summary>
	public class LoggerAdapter : MarshalByRefObjectDisposableBase, ILogger
	{
		private readonly ILog logger;
		private readonly GdsClient.ILogger gdsLogger;

		public LoggerAdapter(GdsClient.ILogger gdsLogger)
		{
			this.gdsLogger = gdsLogger;
			// Every instance writes to the same "LogicEngine" log4net logger.
			logger = LogManager.GetLogger("LogicEngine");
			SyncLog4NetLevelToLoggerLevel();
		}

		/// <summary>
		/// Gets/Sets the Log Level of the logger.
		/// </summary>
		public LogLevel LogLevel
		{
			get
			{
				LogLevel result;
				GdsLogLevel level = gdsLogger.LogLevel;
				// GDS levels with the same name as a LogLevel map directly. The switch covers the
				// names that differ, and anything else reads as None.
				if (!Enum.TryParse(level.ToString(), out result))
				{
					switch (gdsLogger.LogLevel)
					{
						case GdsLogLevel.Crash:
							result = LogLevel.Error;
							break;
						case GdsLogLevel.Verbose:
							result = LogLevel.Debug;
							break;
						case GdsLogLevel.Info:
							result = LogLevel.Information;
							break;
						case GdsLogLevel.Warn:
							result = LogLevel.Warning;
							break;
						default:
							result = LogLevel.None;
							break;
					}
				}
				return result;
			}
			set
			{
				GdsLogLevel gdsLevel = GdsLogLevel.Undefined;
				// These start as "no change". Any value not listed below leaves gdsLevel
				// Undefined, so neither logger is touched.
				Level log4NetLevel = Level.Off;
				switch (value)
				{
					case LogLevel.Debug:
						gdsLevel = GdsLogLevel.Verbose;
						log4NetLevel = Level.Debug;
						break;
					case LogLevel.Information:
						gdsLevel = GdsLogLevel.Info;
						log4NetLevel = Level.Info;
						break;
					case LogLevel.Warning:
						gdsLevel = GdsLogLevel.Warn;
						log4NetLevel = Level.Warn;
						break;
					case LogLevel.Error:
						gdsLevel = GdsLogLevel.Error;
						log4NetLevel = Level.Error;
						break;
					case LogLevel.None:
						// Don't change anything.
						return;
				}

				if (gdsLevel != GdsLogLevel.Undefined)
				{
					// log4net's root level is set and a configuration change is raised, so both
					// loggers filter at the same level.
					gdsLogger.LogLevel = gdsLevel;
					((Hierarchy)LogManager.GetRepository()).Root.Level = log4NetLevel;
					((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Logs information messages.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="message">The message.</param>
		/// <param name="parameters">The parameters.</param>
		public void LogInfo(Location location, string message, params object[] parameters)
		{
			string info = CreateMessage(message, parameters);
			gdsLogger.LogInfo(info, false);
			logger.Info(info);
		}

		/// <summary>
		/// Logs error messages.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="message">The message.</param>
		/// <param name="parameters">The parameters.</param>
		public void LogError(Location location, string message, params object[] parameters)
		{
			string error = CreateMessage(message, parameters);
			gdsLogger.LogError(error, false);
			logger.Error(error);
		}

		/// <summary>
		/// Logs debug messages.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="message">The message.</param>
		/// <param name="parameters">The parameters.</param>
		public void LogDebug(Location location, string message, params object[] parameters)
		{
			// Debug messages go only to log4net and never to the GDS logger.
			string debug = CreateMessage(message, parameters);
			logger.Debug(debug);
		}

		/// <summary>
		/// Logs warning messages.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="message">The message.</param>
		/// <param name="parameters">The parameters.</param>
		public void LogWarning(Location location, string message, params object[] parameters)
		{
			string warning = CreateMessage(message, parameters);
			gdsLogger.LogWarning(warning, false);
			logger.Warn(warning);
		}

		private static string CreateMessage(string message, params object[] parameters)
		{
			string info;
			// Without parameters the message is used verbatim, so braces in it are left as they
			// are. With parameters it is a format string; for example, ("{0} ms", 500) gives "500
			// ms".
			if (parameters != null && parameters.Length > 0)
			{
				info = string.Format(CultureInfo.InvariantCulture, message, parameters);
			}
			else
			{
				info = message;
			}
			return info;
		}

		private void SyncLog4NetLevelToLoggerLevel()
		{
			// Reads the GDS level and writes it back, which applies it to log4net. A GDS level
			// that maps to None changes nothing.
			LogLevel = LogLevel;
		}
	}
}
