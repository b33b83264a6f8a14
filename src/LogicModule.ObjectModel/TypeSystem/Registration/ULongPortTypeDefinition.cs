using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a 64 bit unsigned integer port.
    /// </summary>
    [Serializable]
    public class ULongPortTypeDefinition : PortTypeDefinition
    {
    }
}
