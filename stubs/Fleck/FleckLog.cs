// Stand-in for the Fleck library's logging entry point (Fleck is not served): only what Program calls.
namespace Fleck
{
    using System;

    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class FleckLog
    {
        public static LogLevel Level = LogLevel.Info;

        public static Action<LogLevel, string, Exception> LogAction;
    }
}
