using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a timespan port.
    /// </summary>
    [Serializable]
    public class TimeSpanPortTypeDefinition : PortTypeDefinition
    {
    }
}
