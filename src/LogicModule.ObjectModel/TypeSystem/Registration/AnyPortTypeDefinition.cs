using System;

namespace LogicModule.ObjectModel.TypeSystem.Registration
{
    /// <summary>
    /// A port type definition for any object.
    /// </summary>
    [Serializable]
    public class AnyPortTypeDefinition : PortTypeDefinition
    {
    }
}
