/*
 * Lists stages of configuration change, app data reset and GDS connection.
 */
namespace LogicModule.GdsClient
{
    public enum StateChange
    {
        ConfigurationChangeBegin,

        ConfigurationChangeEnd,

        AppDataResetBegin,

        AppDataResetEnd,

        TryingToConnect,

        ConnectedToGds
    }
}
