/*
 * Holds the GDS connection settings and log level taken from the command line. They are preset to
 * a loopback host, port 8182, Info logging, an insecure connection and empty credentials, so any
 * omitted trailing argument keeps its default.
 */
namespace LogicModule.Engine.Runner
{
    using LogicModule.Engine.Core;

    public class Arguments
    {
        public Arguments()
        {
            this.GdsHost = "127.0.0.1";
            this.GdsPort = 8182;
            this.LogLevel = LogicModule.GdsClient.GdsLogLevel.Info.ToString();
            this.Secure = false;
            this.User = string.Empty;
            this.Password = string.Empty;
        }

        public string GdsHost { get; set; }

        public int GdsPort { get; set; }

        public string LogLevel { get; set; }

        public bool Secure { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
