/*
 * Declares a service of factory methods that turn a type name and a value name into a value
 * object. Each method has a default value, and most return a concrete value-object class. Numeric
 * and time variants also accept a unit string. RegisterType takes a PortTypeDefinition, and the
 * interface inherits the members of INodeContextService.
 */
namespace LogicModule.ObjectModel
{
    using LogicModule.ObjectModel.TypeSystem;
    using LogicModule.ObjectModel.TypeSystem.Registration;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The interface must be marked non-CLS-compliant because CreateUInt and CreateUShort expose
    /// uint and ushort parameters, and unsigned types are not CLS-compliant.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ITypeService : INodeContextService
    {
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        IValueObject CreateValueObject(string typeName, string name, object defaultValue = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        AnyValueObject CreateAny(string typeName, string name, object defaultValue = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        BoolValueObject CreateBool(string typeName, string name, bool? defaultValue = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        ByteValueObject CreateByte(string typeName, string name, byte? defaultValue = null, string unit = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        IntValueObject CreateInt(string typeName, string name, int? defaultValue = null, string unit = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        DoubleValueObject CreateDouble(string typeName, string name, double? defaultValue = null, string unit = null);
        /// <summary>
        /// Repeats the non-CLS-compliant marking at member level because of the uint parameter.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        [System.CLSCompliant(false)]
        UIntValueObject CreateUInt(string typeName, string name, uint? defaultValue = null, string unit = null);
        [System.CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        UShortValueObject CreateUShort(string typeName, string name, ushort? defaultValue = null, string unit = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        TimeSpanValueObject CreateTimeSpan(string typeName, string name, System.TimeSpan? defaultValue = null, string unit = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        DateTimeValueObject CreateDateTime(string typeName, string name, System.DateTime? defaultValue = null, string unit = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        StringValueObject CreateString(string typeName, string name, string defaultValue = null);
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        EnumValueObject CreateEnum(string typeName, string name, string defaultValue = null);
        /// <summary>
        /// A call like CreateEnum(t, n, null) fails to compile as ambiguous, since null converts to
        /// both string and string[]. Cast the null to choose an overload.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Neccessary for simplifying the API.")]
        EnumValueObject CreateEnum(string typeName, string name, string[] allowedValues, string defaultValue = null);
        /// <summary>
        /// Takes neither a default value nor a unit.
        /// </summary>
        StructValueObject CreateStruct(string typeName, string name);
        void RegisterType(PortTypeDefinition definition);
    }
}
