using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a date and time port.
    /// </summary>
    [Serializable]
    public class DateTimePortTypeDefinition : PortTypeDefinition
    {
    }
}
