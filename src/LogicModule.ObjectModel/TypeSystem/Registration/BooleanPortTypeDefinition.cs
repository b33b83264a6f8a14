using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a boolean port.
    /// </summary>
    [Serializable]
    public class BooleanPortTypeDefinition : PortTypeDefinition
    {
    }
}
