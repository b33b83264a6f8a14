using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a 32 bit unsigned integer port.
    /// </summary>
    [Serializable]
    public class UIntPortTypeDefinition : PortTypeDefinition
    {
    }
}
