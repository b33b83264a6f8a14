namespace LogicModule.GdsClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;

    /// <summary>
    /// Requests to the gds server are Tasks. Log, ReportConfigurationState and SendApplicationEvent
    /// return void, so a caller cannot await their delivery. The functions set on the properties
    /// are called to supply node lists.
    /// </summary>
    public interface IGdsClientProtocol : IGdsValueAccess
    {
        /// <summary>
        /// If logic module has not been registered this will be raised the moment the logic module is registered.
        /// If logic module is already registered this event will be never raised.
        ///
        /// Succeeding re-connects will *not* raise this event since this would require modules to re-register after each reconnect.
        /// </summary>
        event EventHandler<EventArgs> Registered;

        /// <summary>
        /// Returns a list of all single chip nodes
        /// </summary>
        Func<IList<object>> GetNodeStatesFunction { get; set; }

        /// <summary>
        /// Returns a list of all loaded nodes
        /// </summary>
        Func<IList<object>> GetLoadedNodesFunction { get; set; }

        /// <summary>
        /// Returns a list of all packages from between the nodes
        /// </summary>
        Func<IList<object>> GetNodePackagesFunction { get; set; }

        /// <summary>
        /// Gets or sets the load time of the logic module.
        /// </summary>
        DateTime? LoadedTime { get; set; }

        /// <summary>
        /// Raised when there was an error parsing or receiving a message.
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Raised when the gds server raised a configuration change.
        /// </summary>
        event EventHandler<EventArgs> ConfigurationChanged;

        /// <summary>
        /// Raised when the gds server raised a log setting change - always requires change state
        /// </summary>
        event EventHandler<LoggingChangeEventArgs> LoggingChanged;

        /// <summary>
        /// Raised when the gds server raised a state change.
        /// </summary>
        event EventHandler<StateChangeEventArgs> StateChanged;

        /// <summary>
        /// Returns the configuration for this logic package as dynamic.
        /// </summary>
        /// <param name="constraints">Filters the configuration for keywords (must be separated by comma).</param>
        Task<object> GetConfigurationAsync(string constraints);

        /// <summary>
        /// Returns the configuration value for the specified key as string.
        /// </summary>
        /// <param name="appName">The value name.</param>
        Task<string> GetAppConfigurationAsync(string appName);

        /// <summary>
        /// Returns a stored property string for the specified key.
        /// </summary>
        /// <param name="key">The key of the property.</param>
        Task<string> GetAppValueAsync(string key);
      
        /// <summary>
        /// Stores a property string for the specified key on the server.
        /// </summary>
        /// <param name="key">The key of the property.</param>
        /// <param name="value">The value of the property.</param>
        Task SetAppValueAsync(string key, string value);
      
        /// <summary>
        /// Removes a stored property string for the specified key on the server.
        /// </summary>
        /// <param name="key">The key of the property to delete.</param>
        Task DeleteAppValueAsync(string key);

        /// <summary>
        /// Sets values to the devices config, e.g. max light intensity in DALI defaults.
        /// Both arguments 'Int32.MaxValue' and 'null' will be parsed as 'STOPP'.
        /// JSON example: { "device_config" : {"max_light_level" : 20, "function_bank" : { "type" : "day_light_factor_reset" } } }
        /// </summary>
        Task SetDeviceConfigAsync(IDictionary<string, object> values);

        /// <summary>
        /// Returns the device config value from this logic module's identifier
        /// Valid values see: HeartbeatClient.GetDeviceConfigAsync()
        /// </summary>
        Task<string> GetDeviceConfigValueAsync(string key);

        /// <summary>
        /// Returns the device config values for the specified keys.
        /// Valid values see: HeartbeatClient.GetDeviceConfigAsync()
        /// </summary>
        Task<IDictionary<string, string>> GetDeviceConfigValuesAsync(ICollection<string> keys);

        /// <summary>
        /// Returns the id from JSON given by LDS. Returns '-1' if no match can be found.
        /// </summary>
        /// <param name="value">The urn or id of a note as in JSON or SELSATIA-DIN.</param>
        Task<int> GetIdFromUrn(string value);

        /// <summary>
        /// Forwards the log message with the specified level to the GDSserver.
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="message">The log message.</param>
        /// <param name="gdsSyslog">Whether the log should used in GDS syslog.</param>
        void Log(GdsLogLevel level, string message, bool gdsSyslog);

        /// <summary>
        /// Forwards the log message with the specified level to the GDSserver.
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="message">The log message.</param>
        void Log(GdsLogLevel level, string message);

        /// <summary>
        /// Sends a configuration statement to GDS that should be shown in the device configuration
        /// </summary>
        void ReportConfigurationState(bool success, string message);

        /// <summary>
        /// Registers/Deregisters for a specific EventType. This method will clear the event type items list.
        /// If you want to register for specific items use SetEventTypeToItems instead.
        /// </summary>
        /// <param name="eventType">The EventType.</param>
        Task SetEventTypeAsync(EventType eventType);

        /// <summary>
        /// Registers for a specific set of nodes. This method will override the EventType to 'None'.
        /// </summary>
        /// <param name="items">A set of node paths.</param>
        Task SetEventTypeAsync(IEnumerable<string> items);

        /// <summary>
        /// Posts a message of type 'event.application'
        /// </summary>
        void SendApplicationEvent(object message);

        /// <summary>
        /// Returns a list of all licenses.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This should not be a property.")]
        Task<IDictionary<string, License>> GetLicenses();

        /// <summary>
        /// Requests GDS to refresh the cache of all licenses. Returns whether licenses did change.
        /// </summary>
        Task<bool> RefreshLicenses();
    }
}
