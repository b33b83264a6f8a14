namespace LogicModule.Engine.Core.Interfaces
{
    /// <summary>
    /// Writes the engine's log messages. The location tells which page, node and port a message is about.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The levels run from None to Debug, in the order LogLevel declares them.
        /// </summary>
        LogLevel LogLevel { get; set; }

        /// <summary>
        /// The location may be null. LogicRuntime passes null for messages that are about no page.
        /// </summary>
        void LogInfo(Location location, string message, params object[] parameters);

        void LogError(Location location, string message, params object[] parameters);

        void LogDebug(Location location, string message, params object[] parameters);

        void LogWarning(Location location, string message, params object[] parameters);
    }
}
