using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for an 8 bit unsigned integer port.
    /// </summary>
    [Serializable]
    public class BytePortTypeDefinition : PortTypeDefinition
    {
    }
}
