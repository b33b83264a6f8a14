using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using LogicModule.ObjectModel.TypeSystem.Internal;
using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel.TypeSystem
{
    public class PortTypeManager
    {
        private IDictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>> factoryMethods;

        private readonly IDictionary<string, IPortType> types = new Dictionary<string, IPortType>();

        public IEnumerable<IPortType> RegisteredTypes => types.Values;

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "This is the nature of  a factory.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "This is the nature of a factory method.")]
        private IDictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>> FactoryMethods => factoryMethods ?? 
            (factoryMethods = new Dictionary<Type, Func<PortTypeDefinition, IPortType, IPortType>>
            {
                {typeof(BooleanPortTypeDefinition), (definition, portType) => new BoolPortType(definition.Name, portType)},
                {typeof(AnyPortTypeDefinition), (definition, portType) => new AnyPortType(definition.Name)},
                {typeof(DoublePortTypeDefinition), (definition, portType) => new DoublePortType(definition.Name, portType)},
                {typeof(ULongPortTypeDefinition), (definition, portType) => new ULongPortType(definition.Name, portType)},
                {typeof(LongPortTypeDefinition), (definition, portType) => new LongPortType(definition.Name, portType)},
                {typeof(IntPortTypeDefinition), (definition, portType) => new IntPortType(definition.Name, portType)},
                {typeof(UIntPortTypeDefinition), (definition, portType) => new UIntPortType(definition.Name, portType)},
                {typeof(UShortPortTypeDefinition), (definition, portType) => new UShortPortType(definition.Name, portType)},
                {typeof(BytePortTypeDefinition), (definition, portType) => new BytePortType(definition.Name, portType)},
                {typeof(StringPortTypeDefinition), (definition, portType) => new StringPortType(definition.Name, portType, int.MaxValue)},
                {typeof(StructPortTypeDefinition), (definition, portType) => CreateStructType((StructPortTypeDefinition)definition, portType)},
                {typeof(EnumPortTypeDefinition), (definition, portType) => new EnumPortType(definition.Name, portType, ((EnumPortTypeDefinition)definition).AllowedValues)},
                {typeof(DateTimePortTypeDefinition), (definition, portType) => new DateTimePortType(definition.Name, portType)},
                {typeof(TimeSpanPortTypeDefinition), (definition, portType) => new TimeSpanPortType(definition.Name, portType)}
                
            });


        public PortTypeManager()
        {
            var portType = new AnyPortType("ANY");
            AddType(portType);

            var boolPortType = new BoolPortType("BINARY", portType);
            AddType(boolPortType);

            var ibool = new BoolPortType("BOOL", boolPortType);
            AddType(ibool);

            var switchPortType = new BoolPortType("SWITCH", boolPortType);
            AddType(switchPortType);

            var updownPortType = new BoolPortType("UPDOWN", boolPortType);
            AddType(updownPortType);

            var numberPortType = new DoublePortType("NUMBER", portType);
            AddType(numberPortType);

            var floatPortType = new DoublePortType("FLOAT", numberPortType);
            AddType(floatPortType);

            var temperaturePortType = new DoublePortType("TEMPERATURE", floatPortType);
            AddType(temperaturePortType);

            var percentPortType = new DoublePortType("PERCENT", floatPortType);
            AddType(percentPortType);

            var degreePortType = new DoublePortType("DEGREE", floatPortType);
            AddType(degreePortType);

            var integerPortType = new IntPortType("INTEGER", numberPortType);
            AddType(integerPortType);

            var bytePortType = new BytePortType("BYTE", integerPortType);
            AddType(bytePortType);

            var shortPortType = new UShortPortType("WORD", integerPortType);
            AddType(shortPortType);
            
            var uintPortType = new UIntPortType("DWORD", integerPortType);
            AddType(uintPortType);

            var longPortType = new LongPortType("INT64", integerPortType);
            AddType(longPortType);

            var ulongPortType = new ULongPortType("QWORD", integerPortType);
            AddType(ulongPortType);

            var timeSpanPortType = new TimeSpanPortType("TIMESPAN", numberPortType);
            AddType(timeSpanPortType);

            var timePortType = new TimeSpanPortType("TIME", timeSpanPortType);
            AddType(timePortType);

            var datePortType = new DateTimePortType("DATE", portType);
            AddType(datePortType);

            var dateTimePortType = new DateTimePortType("DATETIME", datePortType);
            AddType(dateTimePortType);

            var stringPortType = new StringPortType("STRING", portType, int.MaxValue);
            AddType(stringPortType);

            var dataPointPortType = new DataPointPortType("DATAPOINT", portType);
            AddType(dataPointPortType);
        }

        /// <summary>
        /// Creates instance of the requested port type.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="typeName"/> is empty.</exception>
        /// <exception cref="ArgumentException">Requested type <paramref name="typeName"/> is not registered.</exception>
        public IValueObject CreateInstance(string typeName, string name, object defaultValue)
        {
            ValidateIfEmpty(typeName);
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (!types.TryGetValue(typeName.ToUpperInvariant(), out var type))
            {
                throw new ArgumentException("Unknown type requested: " + typeName);
            }
            
            var valueobject = type.CreateInstance();
            valueobject.Name = name;
            valueobject.Value = defaultValue;

            return valueobject;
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
            if (definition.BaseType == null )
            {
                throw new ArgumentNullException("definition", "definition.BaseType");
            }

            definition.Name = definition.Name.ToUpperInvariant();

            if (types.ContainsKey(definition.Name))
                return;

            IPortType baseType = types[definition.BaseType.ToUpperInvariant()];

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

        private void AddType(IPortType type)
        {
            types.Add(type.Name, type);
        }

        private IPortType CreateStructType(StructPortTypeDefinition definition, IPortType basetype)
        {
            IDictionary<string, IPortType> members = new Dictionary<string, IPortType>();
            foreach (var member in definition.Members)
            {
                members.Add(member.Key, GetPortType(member.Value));
            }

            return new StructPortType(definition.Name, basetype, members);
        }
    }
}
