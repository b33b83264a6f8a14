using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Declares a property of a logic node as an output port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OutputAttribute : PortAttribute
    {
    }
}
