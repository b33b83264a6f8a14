using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a string port.
    /// </summary>
    [Serializable]
    public class StringPortTypeDefinition : PortTypeDefinition
    {
    }
}
