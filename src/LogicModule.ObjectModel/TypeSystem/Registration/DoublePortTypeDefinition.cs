using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for a 64 bit floating point number port.
    /// </summary>
    [Serializable]
    public class DoublePortTypeDefinition : PortTypeDefinition
    {
    }
}
