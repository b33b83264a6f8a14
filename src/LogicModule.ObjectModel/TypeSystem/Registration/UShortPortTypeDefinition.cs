using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a 16 bit unsigned integer port.
    /// </summary>
    [Serializable]
    public class UShortPortTypeDefinition : PortTypeDefinition
    {
    }
}
