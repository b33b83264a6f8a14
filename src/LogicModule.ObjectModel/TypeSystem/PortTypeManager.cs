/*
 * Keeps a registry of port types keyed by name and seeds it with a built-in hierarchy rooted at
 * ANY. Callers can add types from definitions, look types up, and create named value objects from
 * them. Names are stored in upper case and every lookup upper-cases its argument, so "float" and
 * "FLOAT" find the same entry. RegisterType picks a factory by the definition's runtime type and
 * hands it the base type, which must already be registered. Struct definitions resolve each member
 * type through GetPortType, so base and member types must be registered before the type that uses
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using LogicModule.ObjectModel.TypeSystem.Internal;
using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel.TypeSystem
{
    public class PortTypeManager
    {
        /// <summary>
        /// Backing field for FactoryMethods; it stays null until a RegisterType call first reaches
        /// the factory lookup.
        /// </summary>
        private IDictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>> factoryMethods;

        /// <summary>
        /// Registry keyed by upper-case type name, which is what lets the upper-casing lookups
        /// below match.
        /// </summary>
        private readonly IDictionary<string, IPortType> types = new Dictionary<string, IPortType>();

        /// <summary>
        /// Live view over the registry's values, so types registered later also appear through it;
        /// registering while enumerating it makes the enumeration throw InvalidOperationException.
        /// </summary>
        public IEnumerable<IPortType> RegisteredTypes => types.Values;

        /// <summary>
        /// Built on first use. Keys are exact definition runtime types, so a subclass of one of
        /// these definitions finds no entry and RegisterType throws ArgumentException. The ANY
        /// factory ignores the base type, and the struct and enum factories cast the definition to
        /// read their extra data.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "This is the nature of  a factory.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "This is the nature of a factory method.")]
        private IDictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>> FactoryMethods => factoryMethods ?? 
            (factoryMethods = new Dictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>>
            {
                {typeof(BooleanPortTypeDefinition), (definition, baseType) => new BoolPortType(definition.Name, baseType)},
                {typeof(AnyPortTypeDefinition), (definition, baseType) => new AnyPortType(definition.Name)},
                {typeof(DoublePortTypeDefinition), (definition, baseType) => new DoublePortType(definition.Name, baseType)},
                {typeof(ULongPortTypeDefinition), (definition, baseType) => new ULongPortType(definition.Name, baseType)},
                {typeof(LongPortTypeDefinition), (definition, baseType) => new LongPortType(definition.Name, baseType)},
                {typeof(IntPortTypeDefinition), (definition, baseType) => new IntPortType(definition.Name, baseType)},
                {typeof(UIntPortTypeDefinition), (definition, baseType) => new UIntPortType(definition.Name, baseType)},
                {typeof(UShortPortTypeDefinition), (definition, baseType) => new UShortPortType(definition.Name, baseType)},
                {typeof(BytePortTypeDefinition), (definition, baseType) => new BytePortType(definition.Name, baseType)},
                {typeof(StringPortTypeDefinition), (definition, baseType) => new StringPortType(definition.Name, baseType, int.MaxValue)},
                {typeof(StructPortTypeDefinition), (definition, baseType) => CreateStructType((StructPortTypeDefinition)definition, baseType)},
                {typeof(EnumPortTypeDefinition), (definition, baseType) => new EnumPortType(definition.Name, baseType, ((EnumPortTypeDefinition)definition).AllowedValues)},
                {typeof(DateTimePortTypeDefinition), (definition, baseType) => new DateTimePortType(definition.Name, baseType)},
                {typeof(TimeSpanPortTypeDefinition), (definition, baseType) => new TimeSpanPortType(definition.Name, baseType)}
                
            });


        /// <summary>
        /// Each type is created with its parent instance, so a parent must be built before its
        /// children: ANY is the root, BINARY and NUMBER branch under it, FLOAT and INTEGER sit
        /// under NUMBER, TIME under TIMESPAN, and DATETIME under DATE. AddType throws on a
        /// duplicate name, so every name here must stay unique.
        /// </summary>
        public PortTypeManager()
        {
            var anyPortType = new AnyPortType("ANY");
            AddType(anyPortType);

            // BOOL, SWITCH and UPDOWN below all take BINARY as their base, so they are siblings
            // rather than a chain.
            var binaryPortType = new BoolPortType("BINARY", anyPortType);
            AddType(binaryPortType);

            var boolPortType = new BoolPortType("BOOL", binaryPortType);
            AddType(boolPortType);

            var switchPortType = new BoolPortType("SWITCH", binaryPortType);
            AddType(switchPortType);

            var updownPortType = new BoolPortType("UPDOWN", binaryPortType);
            AddType(updownPortType);

            var numberPortType = new DoublePortType("NUMBER", anyPortType);
            AddType(numberPortType);

            var floatPortType = new DoublePortType("FLOAT", numberPortType);
            AddType(floatPortType);

            var temperaturePortType = new DoublePortType("TEMPERATURE", floatPortType);
            AddType(temperaturePortType);

            var percentPortType = new DoublePortType("PERCENT", floatPortType);
            AddType(percentPortType);

            var degreePortType = new DoublePortType("DEGREE", floatPortType);
            AddType(degreePortType);

            // INTEGER is an int type, yet the byte, ushort, uint, long and ulong types below all
            // derive from it directly.
            var integerPortType = new IntPortType("INTEGER", numberPortType);
            AddType(integerPortType);

            var bytePortType = new BytePortType("BYTE", integerPortType);
            AddType(bytePortType);

            var ushortPortType = new UShortPortType("WORD", integerPortType);
            AddType(ushortPortType);
            
            var uintPortType = new UIntPortType("DWORD", integerPortType);
            AddType(uintPortType);

            var longPortType = new LongPortType("INT64", integerPortType);
            AddType(longPortType);

            var ulongPortType = new ULongPortType("QWORD", integerPortType);
            AddType(ulongPortType);

            // TIMESPAN hangs under NUMBER, while DATE below hangs directly under ANY.
            var timeSpanPortType = new TimeSpanPortType("TIMESPAN", numberPortType);
            AddType(timeSpanPortType);

            var timePortType = new TimeSpanPortType("TIME", timeSpanPortType);
            AddType(timePortType);

            var datePortType = new DateTimePortType("DATE", anyPortType);
            AddType(datePortType);

            var dateTimePortType = new DateTimePortType("DATETIME", datePortType);
            AddType(dateTimePortType);

            var stringPortType = new StringPortType("STRING", anyPortType, int.MaxValue);
            AddType(stringPortType);

            var dataPointPortType = new DataPointPortType("DATAPOINT", anyPortType);
            AddType(dataPointPortType);
        }

        /// <summary>
        /// Creates instance of the requested port type.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="typeName"/> is empty.</exception>
        /// <exception cref="ArgumentException">Requested type <paramref name="typeName"/> is not registered.</exception>
        public IValueObject CreateInstance(string typeName, string name, object defaultValue)
        {
            // A null or empty type name ends here with ArgumentNullException, before any lookup.
            ValidateIfEmpty(typeName);
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            // An empty value-object name is rejected too, but defaultValue may be null and is
            // passed on unchecked.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The lookup ignores case: "integer" becomes "INTEGER" and finds the built-in
            // IntPortType.
            if (!types.TryGetValue(typeName.ToUpperInvariant(), out var type))
            {
                throw new ArgumentException("Unknown type requested: " + typeName);
            }
            
            // Each call creates a fresh value object from the port type, and its name and then its
            // value are set only after creation.
            var valueObject = type.CreateInstance();
            valueObject.Name = name;
            valueObject.Value = defaultValue;

            return valueObject;
        }

        /// <summary>
        /// Retrieves a port type by its name.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="typeName"/> is empty.</exception>
        /// <exception cref="ArgumentException">Requested type <paramref name="typeName"/> is not registered.</exception>
        public IPortType GetPortType(string typeName)
        {
            ValidateIfEmpty(typeName);
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            // For example, "Temperature" upper-cases to "TEMPERATURE" and returns the
            // DoublePortType whose base is FLOAT.
            if (!types.TryGetValue(typeName.ToUpperInvariant(), out var type))
            {
                throw new ArgumentException("Unknown type requested: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Registers a new port type.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="definition"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Definition of requested type <paramref name="definition"/> is not supported.</exception>
        public void RegisterType(PortTypeDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            // Every definition needs a base type name, including an ANY definition whose factory
            // ignores it.
            if (definition.BaseType == null )
            {
                throw new ArgumentNullException("definition", "definition.BaseType");
            }

            // This overwrites the caller's definition object with the upper-case name, so the
            // factories below build the type under that name.
            definition.Name = definition.Name.ToUpperInvariant();

            // A name that is already registered, built-in or not, keeps its existing type, and the
            // new definition is dropped without error even if its kind differs.
            if (types.ContainsKey(definition.Name))
                return;

            // If the base type name is unknown, the indexer throws KeyNotFoundException rather
            // than ArgumentException.
            IPortType baseType = types[definition.BaseType.ToUpperInvariant()];

            // The registry changes only when a factory exists, so an unsupported definition leaves
            // it untouched.
            if (FactoryMethods.TryGetValue(definition.GetType(), out var factoryMethod ))
            {
                types.Add(definition.Name, factoryMethod(definition, baseType));
                return;
            }

            throw new ArgumentException("Could not create type based on the following definition:" +
                                        definition.GetType());
        }

        private static void ValidateIfEmpty(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }
        }

        /// <summary>
        /// Only the constructor uses this; unlike RegisterType it does not upper-case, and it
        /// throws ArgumentException on a duplicate name.
        /// </summary>
        private void AddType(IPortType type)
        {
            types.Add(type.Name, type);
        }

        private IPortType CreateStructType(StructPortTypeDefinition definition, IPortType baseType)
        {
            IDictionary<string, IPortType> members = new Dictionary<string, IPortType>();
            foreach (var member in definition.Members)
            {
                // Member type names go through GetPortType, so they match regardless of case, and
                // an unknown one throws ArgumentException before the struct type is created.
                members.Add(member.Key, GetPortType(member.Value));
            }

            return new StructPortType(definition.Name, baseType, members);
        }
    }
}
