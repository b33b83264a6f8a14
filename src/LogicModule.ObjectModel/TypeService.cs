/*
 * Builds port value objects by asking one PortTypeManager for an instance of a named type, then
 * casting the result to the class the caller asked for. Every typed Create method goes through
 * CreateValueObject, so the type name decides what gets built and the method only decides the
 * cast. If the name yields another class, the cast throws InvalidCastException. The numeric and
 * time creators then set Unit on the new object. A type must be registered before it can be
 * created; the enum overload with allowed values registers its type itself just before creating.
 */
using System;

using LogicModule.ObjectModel.TypeSystem;
using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Creates the value objects of the node's ports from the types of a <see cref="PortTypeManager"/>.
    /// </summary>
    [CLSCompliant(false)]
    public class TypeService : ITypeService
    {
        /// <summary>
        /// Holds the type definitions this service creates from; RegisterType adds to it, and each
        /// TypeService instance gets its own manager.
        /// </summary>
        private readonly PortTypeManager portTypeManager = new PortTypeManager();

        public IValueObject CreateValueObject(string typeName, string name, object defaultValue = null)
        {
            return portTypeManager.CreateInstance(typeName, name, defaultValue);
        }

        public AnyValueObject CreateAny(string typeName, string name, object defaultValue = null)
        {
            return (AnyValueObject)CreateValueObject(typeName, name, defaultValue);
        }

        public BoolValueObject CreateBool(string typeName, string name, bool? defaultValue = null)
        {
            // A null bool? boxes to a null reference, so omitting the default and passing null
            // reach the manager the same way; the other nullable defaults behave alike.
            return (BoolValueObject)CreateValueObject(typeName, name, defaultValue);
        }

        public ByteValueObject CreateByte(string typeName, string name, byte? defaultValue = null, string unit = null)
        {
            var valueObject = (ByteValueObject)CreateValueObject(typeName, name, defaultValue);
            // Unit is assigned unconditionally after creation, so a null unit argument sets Unit
            // to null on the new object.
            valueObject.Unit = unit;
            return valueObject;
        }

        public IntValueObject CreateInt(string typeName, string name, int? defaultValue = null, string unit = null)
        {
            var valueObject = (IntValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public DoubleValueObject CreateDouble(string typeName, string name, double? defaultValue = null, string unit = null)
        {
            var valueObject = (DoubleValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public UIntValueObject CreateUInt(string typeName, string name, uint? defaultValue = null, string unit = null)
        {
            var valueObject = (UIntValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public UShortValueObject CreateUShort(string typeName, string name, ushort? defaultValue = null, string unit = null)
        {
            var valueObject = (UShortValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public TimeSpanValueObject CreateTimeSpan(string typeName, string name, TimeSpan? defaultValue = null, string unit = null)
        {
            var valueObject = (TimeSpanValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public DateTimeValueObject CreateDateTime(string typeName, string name, DateTime? defaultValue = null, string unit = null)
        {
            var valueObject = (DateTimeValueObject)CreateValueObject(typeName, name, defaultValue);
            valueObject.Unit = unit;
            return valueObject;
        }

        public StringValueObject CreateString(string typeName, string name, string defaultValue = null)
        {
            return (StringValueObject)CreateValueObject(typeName, name, defaultValue);
        }

        public EnumValueObject CreateEnum(string typeName, string name, string defaultValue = null)
        {
            return (EnumValueObject)CreateValueObject(typeName, name, defaultValue);
        }

        public EnumValueObject CreateEnum(string typeName, string name, string[] allowedValues, string defaultValue = null)
        {
            // Registers the enum type first so the plain overload can find it by name; e.g.
            // CreateEnum("Mode", "m", new[] { "On", "Off" }) registers "Mode" based on Any with
            // those values, then calls CreateEnum("Mode", "m", null).
            RegisterType(new EnumPortTypeDefinition { Name = typeName, BaseType = PortTypes.Any, AllowedValues = allowedValues });
            return CreateEnum(typeName, name, defaultValue);
        }

        public StructValueObject CreateStruct(string typeName, string name)
        {
            // Struct values take no default, so defaultValue stays null.
            return (StructValueObject)CreateValueObject(typeName, name);
        }

        public void RegisterType(PortTypeDefinition definition)
        {
            portTypeManager.RegisterType(definition);
        }
    }
}
