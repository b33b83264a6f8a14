/*
 * Exercises the port type system through a TypeService and, in places, a standalone
 * PortTypeManager. It covers value conversion into each port type, saturation or exceptions at
 * range and length limits, and enumerations limited to their allowed values. It also covers struct
 * ports kept in step with their members, assignability along the type hierarchy, registration of
 * new types, change notification and binary serialization round trips. Type names are matched
 * without regard to case, and a name registered a second time keeps its first definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;
using LogicModule.ObjectModel.TypeSystem.Registration;
using Xunit;

namespace LogicModule.Tests.ObjectModel
{
    public class TypeSystemTests
    {
        /// <summary>
        /// xUnit builds a fresh instance of the class for each test case, so this field is new for
        /// each case. Types registered in one test do not carry over to another.
        /// </summary>
        private readonly TypeService types = new TypeService();

        /// <summary>
        /// Round-trips a value through BinaryFormatter in memory, rewinding the stream before
        /// reading it back. The result is a separately deserialized object graph. The method is
        /// internal static, so other test classes in this assembly can reach it.
        /// </summary>
        internal static T Copy<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        private static readonly DateTime Date = new DateTime(2020, 1, 2, 3, 4, 5);

        /// <summary>
        /// Each row gives a port type name, an input, and the value read back after assignment.
        /// "4.6" into INTEGER gives 5, so text is rounded rather than truncated. A 90-second
        /// TimeSpan into INTEGER gives 90, so timespans convert as whole seconds, and "2.5" into
        /// TIMESPAN gives 2.5 seconds. A DateTime into TIMESPAN keeps its ticks. The saturation
        /// rows clamp values outside the target type to its bounds, such as "300" to byte 255 and
        /// -1 to 0 for the unsigned types.
        /// </summary>
        public static TheoryData<string, object, object> Conversions => new TheoryData<string, object, object>
        {
            { "INTEGER", "42", 42 },
            { "INTEGER", "4.6", 5 },
            { "INTEGER", true, 1 },
            { "INTEGER", TimeSpan.FromSeconds(90), 90 },
            { "BOOL", "1", true },
            { "BOOL", "false", false },
            { "BOOL", 0, false },
            { "TIMESPAN", "00:01:30", TimeSpan.FromSeconds(90) },
            { "TIMESPAN", "2.5", TimeSpan.FromSeconds(2.5) },
            { "TIME", 3, TimeSpan.FromSeconds(3) },
            { "TIMESPAN", Date, TimeSpan.FromTicks(Date.Ticks) },
            { "DATETIME", "2020-01-02 03:04:05", Date },
            { "STRING", 1.5, "1.5" },
            { "STRING", true, "True" },
            { "STRING", TimeSpan.FromSeconds(90), "00:01:30" },
            { "STRING", Date, "2020-01-02 03:04:05" },
            { "NUMBER", "1e3", 1000.0 },
            { "ANY", "as is", "as is" },
            // saturation at the limits of the type
            { "BYTE", "300", (byte)255 },
            { "BYTE", -5, (byte)0 },
            { "WORD", 70000, (ushort)65535 },
            { "DWORD", -1, 0u },
            { "QWORD", -1, 0ul },
            { "INT64", 1e30, long.MaxValue },
            { "INTEGER", "99999999999", int.MaxValue },
            { "INTEGER", 1e12, int.MaxValue },
        };

        [Theory]
        [MemberData(nameof(Conversions))]
        public void ValueIsConvertedToThePortType(string typeName, object value, object expected)
        {
            // The port is created by type name rather than through a typed factory, so its value
            // object class comes from the definition registered under that name.
            var valueObject = types.CreateValueObject(typeName, "port");
            valueObject.Value = value;
            Assert.Equal(expected, valueObject.Value);
        }

        /// <summary>
        /// Inputs that no converter accepts for the type: unparsable text, a bool into TIMESPAN, a
        /// number into DATETIME, a DateTime into NUMBER, and a DataPoint into STRING.
        /// </summary>
        public static TheoryData<string, object> FailedConversions => new TheoryData<string, object>
        {
            { "INTEGER", "abc" },
            { "BOOL", "abc" },
            { "TIMESPAN", true },
            { "TIMESPAN", "1:xx" },
            { "DATETIME", 5 },
            { "NUMBER", Date },
            { "DATAPOINT", "x" },
            { "STRING", new DataPoint("BOOL", null) },
        };

        [Theory]
        [MemberData(nameof(FailedConversions))]
        public void UnconvertibleValueThrowsConversionException(string typeName, object value)
        {
            var valueObject = types.CreateValueObject(typeName, "port");
            // The exception must carry the port's name, here "port".
            var exception = Assert.Throws<ValueObjectConversionException>(() => valueObject.Value = value);
            Assert.Equal("port", exception.Name);
        }

        /// <summary>
        /// The port starts at 3 with limits 2 to 7. Saturation clamps 8 and "300" to 7 and -1 to 2,
        /// so the configured limits apply, not just the byte range. With Exception, the same inputs
        /// throw, while an in-range 5 is stored.
        /// </summary>
        [Theory]
        [InlineData(OutOfRangeBehavior.Saturation, 8, (byte)7)]
        [InlineData(OutOfRangeBehavior.Saturation, "300", (byte)7)]
        [InlineData(OutOfRangeBehavior.Saturation, -1, (byte)2)]
        [InlineData(OutOfRangeBehavior.Exception, 8, null)]
        [InlineData(OutOfRangeBehavior.Exception, "300", null)]
        [InlineData(OutOfRangeBehavior.Exception, -1, null)]
        [InlineData(OutOfRangeBehavior.Exception, 5, (byte)5)]
        public void OutOfRangeSaturatesOrThrows(OutOfRangeBehavior behavior, object value, object expected)
        {
            var valueObject = types.CreateByte("BYTE", "b", 3);
            valueObject.MinValue = 2;
            valueObject.MaxValue = 7;
            valueObject.OutOfRangeBehavior = behavior;

            // A null expected value marks the cases that must throw. In those cases the value must
            // stay at its starting 3, so a refused assignment changes nothing.
            if (expected == null)
            {
                // The cast to IValueObject makes the assignment take an object, so a string or int
                // is converted before the range check.
                Assert.Throws<ValueObjectOutOfRangeException>(() => ((IValueObject)valueObject).Value = value);
                Assert.Equal(3, valueObject.Value);
            }
            else
            {
                ((IValueObject)valueObject).Value = value;
                Assert.Equal(expected, ((IValueObject)valueObject).Value);
            }
        }

        [Fact]
        public void RangeLimitsMustNotCross()
        {
            // A minimum above the current maximum, or a maximum below the current minimum, throws
            // ValueObjectOutOfRangeException.
            var valueObject = types.CreateInt("INTEGER", "i");
            valueObject.MaxValue = 10;
            Assert.Throws<ValueObjectOutOfRangeException>(() => valueObject.MinValue = 11);
            valueObject.MinValue = 5;
            Assert.Throws<ValueObjectOutOfRangeException>(() => valueObject.MaxValue = 4);
            // Metadata arrives as strings keyed by property name and is parsed into the typed
            // limits and the unit. The values 6 and 8 fall inside the earlier 5 to 10 range, so
            // applying them in either order never crosses the limits.
            valueObject.ApplyMetadata(new Dictionary<string, string> { { "MinValue", "6" }, { "MaxValue", "8" }, { "Unit", "K" } });
            Assert.Equal(new object[] { 6, 8, "K" }, new object[] { valueObject.MinValue, valueObject.MaxValue, valueObject.Unit });
        }

        [Fact]
        public void StringIsLimitedToMaxLength()
        {
            var valueObject = types.CreateString("STRING", "s", "ab");
            // No behaviour has been set at this point, so the default saturation cuts "abcdef" to
            // the MaxLength of 3, giving "abc".
            valueObject.ApplyMetadata(new Dictionary<string, string> { { "MaxLength", "3" } });
            valueObject.Value = "abcdef";
            Assert.Equal("abc", valueObject.Value);

            // With Exception, a four-character string throws and the stored "abc" stays. A
            // negative MaxLength is refused outright.
            valueObject.OutOfRangeBehavior = OutOfRangeBehavior.Exception;
            Assert.Throws<ValueObjectOutOfRangeException>(() => valueObject.Value = "abcd");
            Assert.Equal("abc", valueObject.Value);
            Assert.Throws<ValueObjectOutOfRangeException>(() => valueObject.MaxLength = -1);
        }

        [Fact]
        public void EnumTakesOnlyItsAllowedValues()
        {
            // The fourth argument is the initial value, and it must be one of the allowed values.
            var first = types.CreateEnum("COLORS", "first", new[] { "Red", "Green" }, "Red");
            Assert.Equal("Red", first.Value);
            first.Value = "Green";
            Assert.Equal("Green", first.Value);
            // A value outside the allowed list throws and leaves "Green" in place.
            Assert.Throws<ValueObjectOutOfRangeException>(() => first.Value = "Blue");
            Assert.Equal("Green", first.Value);

            // Without allowed values, or with others, the type registered first is used.
            var second = types.CreateEnum("colors", "second");
            var third = types.CreateEnum("COLORS", "third", new[] { "Blue" });
            Assert.Equal(new[] { "Red", "Green" }, second.AllowedValues);
            Assert.Equal(new[] { "Red", "Green" }, third.AllowedValues);
            // An enumeration port created without an initial value holds null rather than its
            // first allowed value.
            Assert.Null(second.Value);
            // An initial value outside the given allowed values throws
            // ValueObjectOutOfRangeException. A name with no registration and no allowed values
            // throws ArgumentException instead.
            Assert.Throws<ValueObjectOutOfRangeException>(() => types.CreateEnum("OTHER", "x", new[] { "A" }, "B"));
            Assert.Throws<ArgumentException>(() => types.CreateEnum("UNREGISTERED", "x"));
        }

        [Fact]
        public void StructValueFollowsItsMembers()
        {
            // Registers a struct type, named in lower case, with an INTEGER member X and a BOOL
            // member On. It is later created as "POINT", which relies on case-insensitive
            // matching.
            var definition = new StructPortTypeDefinition { Name = "point", BaseType = "ANY" };
            definition.Members.Add("X", "INTEGER");
            definition.Members.Add("On", "BOOL");
            types.RegisterType(definition);

            var point = types.CreateStruct("POINT", "p");
            // Assigning a dictionary converts each entry by its member's type: "5" becomes int 5
            // and 1 becomes true.
            point.Value = new Dictionary<string, object> { { "X", "5" }, { "On", 1 } };
            Assert.Equal(5, point.Members["X"].Value);
            Assert.Equal(true, point.Members["On"].Value);

            ValueChangedEventArgs args = null;
            // Setting a single member raises the struct's ValueSet, and the struct's Value
            // dictionary reflects the members, so X reads 7 while On keeps true.
            point.ValueSet += (s, e) => args = e;
            point.Members["X"].Value = 7;
            Assert.Equal(7, point.Value["X"]);
            Assert.Equal(true, point.Value["On"]);
            Assert.NotNull(args);
            Assert.True(point.ValueEquals(new Dictionary<string, object> { { "X", 7 }, { "On", true } }));
            // ValueEquals compares the key sets too, so an extra key Z makes the dictionaries
            // unequal even when X and On match.
            Assert.False(point.ValueEquals(new Dictionary<string, object> { { "X", 7 }, { "On", true }, { "Z", 1 } }));

            // A refused value leaves the struct following its members.
            Assert.Throws<ArgumentException>(() => ((IValueObject)point).Value = "5");
            point.Members["X"].Value = 8;
            Assert.Equal(8, point.Value["X"]);
        }

        /// <summary>
        /// Each row gives a source type, a target type, and whether a port of the first may be
        /// assigned to one of the second. Assignability runs from a derived type up to its bases,
        /// never downward. BYTE reaches INTEGER but NUMBER does not, and DATETIME reaches DATE but
        /// not the reverse. Lower-case "switch" resolves like SWITCH.
        /// </summary>
        [Theory]
        [InlineData("TEMPERATURE", "NUMBER", true)]
        [InlineData("BYTE", "INTEGER", true)]
        [InlineData("TIME", "NUMBER", true)]
        [InlineData("DATETIME", "DATE", true)]
        [InlineData("switch", "BINARY", true)]
        [InlineData("STRING", "ANY", true)]
        [InlineData("NUMBER", "INTEGER", false)]
        [InlineData("SWITCH", "BOOL", false)]
        [InlineData("DATE", "DATETIME", false)]
        public void TypeHierarchyDecidesAssignability(string from, string to, bool expected)
        {
            // Uses a new PortTypeManager with nothing registered on it, so the answers come only
            // from the types it starts with.
            var manager = new PortTypeManager();
            Assert.Equal(expected, manager.GetPortType(from).IsAssignableTo(manager.GetPortType(to)));
        }

        /// <summary>
        /// Pairs each definition kind with the value object class it must produce. The test sets a
        /// name and base on each definition before registering it.
        /// </summary>
        public static TheoryData<PortTypeDefinition, Type> Definitions => new TheoryData<PortTypeDefinition, Type>
        {
            { new BooleanPortTypeDefinition(), typeof(BoolValueObject) },
            { new BytePortTypeDefinition(), typeof(ByteValueObject) },
            { new IntPortTypeDefinition(), typeof(IntValueObject) },
            { new UShortPortTypeDefinition(), typeof(UShortValueObject) },
            { new UIntPortTypeDefinition(), typeof(UIntValueObject) },
            { new LongPortTypeDefinition(), typeof(LongValueObject) },
            { new ULongPortTypeDefinition(), typeof(ULongValueObject) },
            { new DoublePortTypeDefinition(), typeof(DoubleValueObject) },
            { new TimeSpanPortTypeDefinition(), typeof(TimeSpanValueObject) },
            { new DateTimePortTypeDefinition(), typeof(DateTimeValueObject) },
            { new StringPortTypeDefinition(), typeof(StringValueObject) },
            { new AnyPortTypeDefinition(), typeof(AnyValueObject) },
        };

        [Theory]
        [MemberData(nameof(Definitions))]
        public void RegisteredTypeCreatesItsValueObject(PortTypeDefinition definition, Type expected)
        {
            // The base type is given in lower case and the name is looked up as "Mine", yet the
            // port type reports "MINE". The value object class follows the definition kind, not
            // the INTEGER base.
            definition.Name = "mine";
            definition.BaseType = "integer";
            types.RegisterType(definition);
            var valueObject = types.CreateValueObject("Mine", "m");
            Assert.IsType(expected, valueObject);
            Assert.Equal("MINE", valueObject.PortType.Name);
        }

        [Fact]
        public void RegisteredTypeJoinsTheHierarchyAndUnknownTypesAreRefused()
        {
            var manager = new PortTypeManager();
            // The second registration reuses the name in a different case with a BOOL base. The
            // first, INTEGER-based definition stays in force, so LEVEL reaches NUMBER and yields
            // an IntValueObject.
            manager.RegisterType(new IntPortTypeDefinition { Name = "level", BaseType = "INTEGER" });
            manager.RegisterType(new BooleanPortTypeDefinition { Name = "LEVEL", BaseType = "BOOL" });
            Assert.True(manager.GetPortType("LEVEL").IsAssignableTo(manager.GetPortType("NUMBER")));
            Assert.IsType<IntValueObject>(manager.CreateInstance("level", "l", 1));

            // An unknown name throws ArgumentException, while an empty name throws
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => manager.GetPortType("UNKNOWN"));
            Assert.Throws<ArgumentException>(() => manager.CreateInstance("UNKNOWN", "u", null));
            Assert.Throws<ArgumentNullException>(() => manager.CreateInstance("", "u", null));
        }

        [Fact]
        public void ValueSetReportsEachAcceptedValue()
        {
            var valueObject = types.CreateInt("INTEGER", "n", 1);
            // The port starts at 1, and WasSet is cleared so that the flag reflects only
            // assignments made in this test.
            valueObject.WasSet = false;
            var events = new List<ValueChangedEventArgs>();
            valueObject.ValueSet += (s, e) => events.Add(e);

            // A failed conversion neither sets WasSet nor raises ValueSet.
            Assert.Throws<ValueObjectConversionException>(() => ((IValueObject)valueObject).Value = "x");
            Assert.False(valueObject.WasSet);
            Assert.Empty(events);

            valueObject.Value = 2;
            Assert.True(valueObject.WasSet);
            // Blocking empties the value and raises ValueSet a second time.
            valueObject.BlockGraph();
            Assert.False(valueObject.HasValue);
            // The first event carries new value 2, old value 1 and port name "n". The second
            // carries new value null and old value 2.
            Assert.Equal(new object[] { 2, 1, "n", null, 2 }, new[] { events[0].NewValue, events[0].OldValue, events[0].Name, events[1].NewValue, events[1].OldValue });
        }

        [Fact]
        public void CreateMethodsApplyDefaultAndUnit()
        {
            // Each typed factory takes a type name, a port name, a default value and a unit, and
            // Check reads all four back. Aliases such as PERCENT, TIME and DATE are kept as the
            // port type name.
            Check(types.CreateByte("BYTE", "v", 1, "u"), (byte)1, "BYTE");
            Check(types.CreateInt("INTEGER", "v", -2, "u"), -2, "INTEGER");
            Check(types.CreateDouble("PERCENT", "v", 0.5, "u"), 0.5, "PERCENT");
            Check(types.CreateUInt("DWORD", "v", 3, "u"), 3u, "DWORD");
            Check(types.CreateUShort("WORD", "v", 4, "u"), (ushort)4, "WORD");
            Check(types.CreateTimeSpan("TIME", "v", TimeSpan.FromMinutes(1), "u"), TimeSpan.FromMinutes(1), "TIME");
            Check(types.CreateDateTime("DATE", "v", Date, "u"), Date, "DATE");
            Assert.True(types.CreateBool("SWITCH", "v", true).Value);
            Assert.Equal("t", types.CreateString("STRING", "v", "t").Value);
            Assert.Equal(5, types.CreateAny("ANY", "v", 5).Value);
            // A port created without a default has no value.
            Assert.False(types.CreateInt("INTEGER", "v").HasValue);
        }

        /// <summary>
        /// Shared reader for the numeric factories, which are all called with port name "v" and
        /// unit "u".
        /// </summary>
        private static void Check<T>(NumericValueObject<T> valueObject, T expected, string typeName) where T : struct, IComparable
        {
            Assert.Equal(expected, valueObject.Value);
            Assert.Equal("u", valueObject.Unit);
            Assert.Equal(typeName, valueObject.PortType.Name);
            Assert.Equal("v", valueObject.Name);
        }

        [Theory]
        [InlineData("ANY", "x")]
        [InlineData("BOOL", true)]
        [InlineData("BYTE", 7)]
        [InlineData("INTEGER", -7)]
        [InlineData("WORD", 7)]
        [InlineData("DWORD", 7)]
        [InlineData("INT64", 7)]
        [InlineData("QWORD", 7)]
        [InlineData("NUMBER", 7.5)]
        [InlineData("TIMESPAN", "00:00:07")]
        [InlineData("DATETIME", "2020-01-02 03:04:05")]
        [InlineData("STRING", "x")]
        [InlineData("YES_NO", "Yes")]
        public void ValueObjectCopiesKeepNameAndValue(string typeName, object value)
        {
            // Registered in every case so that the YES_NO row has an enumeration to create. The
            // other rows do not use it.
            types.RegisterType(new EnumPortTypeDefinition { Name = "YES_NO", BaseType = "ANY", AllowedValues = new[] { "Yes", "No" } });
            var valueObject = types.CreateValueObject(typeName, "port", value);
            // ValueEquals checks that the value converted at creation, such as "00:00:07" as a
            // TimeSpan, survives serialization.
            var copy = Copy(valueObject);
            Assert.Equal("port", copy.Name);
            Assert.True(copy.ValueEquals(valueObject.Value));
        }

        [Fact]
        public void SchedulerTokenCopiesStayEqual()
        {
            // A token copied through serialization must equal its source, while two separately
            // created tokens must differ.
            var token = new SchedulerToken();
            Assert.Equal(token, Copy(token));
            Assert.NotEqual(token, new SchedulerToken());
        }
    }
}
