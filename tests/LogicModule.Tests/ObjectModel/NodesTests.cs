/*
 * Checks that node classes from three assemblies can be built through a constructor that takes
 * only a node context, and that each built node exposes the expected number of port properties,
 * each with a port type. A second test reads the default and allowed values of one node's
 * enumeration parameters, sees one parameter disappear after another changes, and checks which
 * port attributes are shown by default.
 */
using System;
using System.Linq;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;
using Selsatia.Logic.G1Nodes;
using Xunit;

namespace LogicModule.Tests.ObjectModel
{
    public class NodesTests
    {
        /// <summary>
        /// Looks up the public constructor that takes an INodeContext and passes it a new
        /// TypeServiceContext. If a type has no such constructor, GetConstructor returns null and
        /// the call fails with a NullReferenceException rather than an assertion.
        /// </summary>
        private static ILogicNode Construct(Type type)
        {
            return (ILogicNode)type.GetConstructor(new[] { typeof(INodeContext) }).Invoke(new object[] { new TypeServiceContext() });
        }

        [Theory]
        [InlineData(typeof(DoorcomStateNode), "LogicModule.Nodes", 11)]
        [InlineData(typeof(NotificationNode), "LogicModule.Nodes", 10)]
        [InlineData(typeof(LogicModule.Nodes.Torredex), "LogicModule.Nodes.Torredex", 4)]
        public void NodeConstructsThroughItsContextConstructor(Type type, string assemblyName, int createdPorts)
        {
            var node = Construct(type);
            Assert.Equal(assemblyName, type.Assembly.GetName().Name);

            // Counts only properties that carry PortAttribute, inherited attributes included,
            // whose value on the built node is an IValueObject. A port property left null is
            // dropped by OfType and so lowers the count.
            var ports = type.GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(PortAttribute), true).Any())
                .Select(p => p.GetValue(node, null))
                .OfType<IValueObject>()
                .ToList();
            Assert.Equal(createdPorts, ports.Count);
            Assert.All(ports, port => Assert.NotNull(port.PortType));
        }

        [Fact]
        public void NotificationNodeSetsUpItsEnumParameters()
        {
            var node = (NotificationNode)Construct(typeof(NotificationNode));
            Assert.Equal("LedSelectionFixed", node.LedSelection.Value);
            Assert.Equal("LedColorNone", node.LedColor.Value);
            Assert.Equal(new[] { "Yes", "No" }, node.UseStringMerging.AllowedValues);

            // Switching the selection to single is expected to remove the colour parameter and
            // leave LedValue at 0 with a maximum of 7.
            node.LedSelection.Value = "LedSelectionSingle";
            Assert.Null(node.LedColor);
            Assert.Equal(new object[] { (byte)0, (byte)7 }, new object[] { node.LedValue.Value, node.LedValue.MaxValue });

            var attribute = (PortAttribute)typeof(NotificationNode).GetProperty("LedSelection").GetCustomAttributes(true).Single();
            Assert.False(attribute.IsDefaultShown);
            Assert.True(((InputAttribute)typeof(NotificationNode).GetProperty("Trigger").GetCustomAttributes(true).Single()).IsDefaultShown);
        }
    }
}
