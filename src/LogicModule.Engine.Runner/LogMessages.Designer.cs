namespace LogicModule.Engine.Runner
{
    using System.Diagnostics.CodeAnalysis;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LogMessages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LogMessages()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LogicModule.Engine.Runner.LogMessages", typeof(LogMessages).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CancelKeyPressed
        {
            get
            {
                return ResourceManager.GetString("CancelKeyPressed", resourceCulture);
            }
        }

        internal static string CommandLineArgs
        {
            get
            {
                return ResourceManager.GetString("CommandLineArgs", resourceCulture);
            }
        }

        internal static string EndProgram
        {
            get
            {
                return ResourceManager.GetString("EndProgram", resourceCulture);
            }
        }

        internal static string FirstStartupSleepTimeSet
        {
            get
            {
                return ResourceManager.GetString("FirstStartupSleepTimeSet", resourceCulture);
            }
        }

        internal static string GdsDisconnect
        {
            get
            {
                return ResourceManager.GetString("GdsDisconnect", resourceCulture);
            }
        }

        internal static string GdsQueueLength
        {
            get
            {
                return ResourceManager.GetString("GdsQueueLength", resourceCulture);
            }
        }

        internal static string GraphQueueCount
        {
            get
            {
                return ResourceManager.GetString("GraphQueueCount", resourceCulture);
            }
        }

        internal static string Heartbeat
        {
            get
            {
                return ResourceManager.GetString("Heartbeat", resourceCulture);
            }
        }

        internal static string IpcEnabledSet
        {
            get
            {
                return ResourceManager.GetString("IpcEnabledSet", resourceCulture);
            }
        }

        internal static string IpcServerErrorResponse
        {
            get
            {
                return ResourceManager.GetString("IpcServerErrorResponse", resourceCulture);
            }
        }

        internal static string IpcServerNotResponding
        {
            get
            {
                return ResourceManager.GetString("IpcServerNotResponding", resourceCulture);
            }
        }

        internal static string IpcServerRegistered
        {
            get
            {
                return ResourceManager.GetString("IpcServerRegistered", resourceCulture);
            }
        }

        internal static string IpcTimeoutSet
        {
            get
            {
                return ResourceManager.GetString("IpcTimeoutSet", resourceCulture);
            }
        }

        internal static string LogicEngineStarted
        {
            get
            {
                return ResourceManager.GetString("LogicEngineStarted", resourceCulture);
            }
        }

        internal static string NodeEventsEnabledSet
        {
            get
            {
                return ResourceManager.GetString("NodeEventsEnabledSet", resourceCulture);
            }
        }

        internal static string Restarting
        {
            get
            {
                return ResourceManager.GetString("Restarting", resourceCulture);
            }
        }

        internal static string SchedulerActionLimit
        {
            get
            {
                return ResourceManager.GetString("SchedulerActionLimit", resourceCulture);
            }
        }

        internal static string TimeoutSet
        {
            get
            {
                return ResourceManager.GetString("TimeoutSet", resourceCulture);
            }
        }
        internal static string ValueEvent
        {
            get
            {
                return ResourceManager.GetString("ValueEvent", resourceCulture);
            }
        }
    }
}
