using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a 32 bit signed integer port.
    /// </summary>
    [Serializable]
    public class IntPortTypeDefinition : PortTypeDefinition
    {
    }
}
