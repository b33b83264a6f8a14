/*
 * Tests the node helper extensions and base classes: lists that grow and shrink with a counter,
 * optional inputs that appear or vanish with a Yes/No or action value, a tolerant double
 * comparison, localization lookup, and value objects built from a datapoint. Small private node
 * classes implement only the interface each helper needs. TypeServiceContext hands a TypeService
 * to nodes that ask their context for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;
using Xunit;

namespace LogicModule.Tests.ObjectModel
{
    internal sealed class TypeServiceContext : INodeContext
    {
        public readonly TypeService Types = new TypeService();

        public T GetService<T>() where T : INodeContextService
        {
            // Only TypeService is served; a request for any other service type gets default(T).
            return Types is T service ? service : default(T);
        }
    }

    public class NodeHelpersTests
    {
        private readonly TypeService types = new TypeService();

        private sealed class ReinitNode : IReinitializable
        {
            public BoolValueObject Restart { get; set; }
            public BoolValueObject Reinitialize { get; set; }
            public EnumValueObject HasRestartInput { get; set; }
            public EnumValueObject HasReinitializeInput { get; set; }
        }

        private sealed class ActivateNode : IActivatable<IntValueObject>
        {
            public BoolValueObject ActivateAction { get; set; }
            public IntValueObject ActivateValue { get; set; }
        }

        private sealed class YesNoActivateNode : IActivatable<EnumValueObject, IValueObject>
        {
            public BoolValueObject Active { get { return null; } }
            public EnumValueObject ActivateAction { get; set; }
            public IValueObject ActivateValue { get; set; }
        }

        private sealed class DeactivateNode : IDeactivatable<IValueObject>
        {
            public EnumValueObject DeactivateAction { get; set; }
            public IValueObject DeactivateValue { get; set; }
        }

        private sealed class TextNode : LocalizablePrefixLogicNodeBase
        {
            public TextNode(string prefix) : base(new TypeServiceContext(), prefix)
            {
                // Localized texts come from the NodeTexts resources embedded in this test
                // assembly.
                ResourceManager = new ResourceManager("LogicModule.Tests.ObjectModel.NodeTexts", typeof(TextNode).Assembly);
            }
        }

        private sealed class PlainNode : LogicNodeBase
        {
            public PlainNode() : base(new TypeServiceContext())
            {
                ResourceManager = new ResourceManager("LogicModule.Tests.ObjectModel.NodeTexts", typeof(PlainNode).Assembly);
            }
        }

        [Fact]
        public void ListFollowsItsCounter()
        {
            var list = new List<IValueObject>();
            // The counter starts at 2, so the list starts as In1, In2, with each item created as a
            // BOOL set to false.
            var count = types.CreateInt("INTEGER", "Count", 2);
            int changes = 0, sets = 0;
            EventHandler<ValueChangedEventArgs> handler = (s, e) => sets++;
            // The handler is attached to each item created, and the last callback runs on each
            // later change of the counter.
            ListHelpers.ConnectListToCounter(list, count, types.GetValueObjectCreator("BOOL", "In", false), handler, () => changes++);
            Assert.Equal(new[] { "In1", "In2" }, list.Select(v => v.Name));
            Assert.Equal(false, list[1].Value);

            count.Value = 4;
            Assert.Equal(new[] { "In1", "In2", "In3", "In4" }, list.Select(v => v.Name));
            list[3].Value = true;
            Assert.Equal(1, sets);

            var removed = list[3];
            // Shrinking to 1 removes In2 to In4 and detaches their handler, so setting the removed
            // item no longer counts as a set.
            count.Value = 1;
            Assert.Equal(new[] { "In1" }, list.Select(v => v.Name));
            removed.Value = false;
            Assert.Equal(1, sets);
            // Two changes, one for 2 to 4 and one for 4 to 1; filling the list at connect time did
            // not call the callback.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void RestartAndReinitializeInputsAppearOnYes()
        {
            var node = new ReinitNode();
            node.CreateRestartAndReinitializeInputs(types);
            // Both selectors start at No, and no inputs exist yet.
            Assert.Equal(NodeHelperExtensions.YesNoEnum.No, node.HasRestartInput.Value);
            Assert.Null(node.Restart);

            node.HasRestartInput.Value = "Yes";
            node.HasReinitializeInput.Value = "Yes";
            var restart = node.Restart;
            Assert.Equal(new object[] { "Restart", "BINARY", false }, new object[] { restart.Name, restart.PortType.Name, restart.Value });
            Assert.Equal("Reinitialize", node.Reinitialize.Name);

            // Setting Yes again keeps the same input object instead of creating a new one.
            node.HasRestartInput.Value = "Yes";
            Assert.Same(restart, node.Restart);
            node.HasRestartInput.Value = "No";
            Assert.Null(node.Restart);
            // The selector accepts only Yes and No.
            Assert.Throws<ValueObjectOutOfRangeException>(() => node.HasRestartInput.Value = "Maybe");
        }

        [Fact]
        public void ActivationInputsCreateTheValueWhenActive()
        {
            var node = new ActivateNode();
            int calls = 0;
            // Action is created as false and the value as an INTEGER defaulting to 7; the callback
            // runs each time the value input appears or vanishes.
            node.CreateActivationInputs(types, "INTEGER", false, 7, () => calls++);
            Assert.False(node.ActivateAction.Value);
            Assert.Null(node.ActivateValue);

            node.ActivateAction.Value = true;
            Assert.Equal(7, node.ActivateValue.Value);
            node.ActivateAction.Value = false;
            Assert.Null(node.ActivateValue);
            Assert.Equal(2, calls);

            var yesNo = new YesNoActivateNode();
            // The Yes/No form works the same way, and its two toggles take the call count from 2
            // to 4.
            yesNo.CreateYesNoActivationInputs(types, "PERCENT", false, 50.0, () => calls++);
            Assert.Equal("No", yesNo.ActivateAction.Value);
            yesNo.ActivateAction.Value = "Yes";
            Assert.Equal(new object[] { "PERCENT", 50.0 }, new object[] { yesNo.ActivateValue.PortType.Name, yesNo.ActivateValue.Value });
            yesNo.ActivateAction.Value = "No";
            Assert.Null(yesNo.ActivateValue);
            Assert.Equal(4, calls);
        }

        [Theory]
        [InlineData(false, "AbortAndSend", true)]
        [InlineData(false, "Abort", false)]
        [InlineData(true, "PauseAndSend", true)]
        [InlineData(true, "Pause", false)]
        [InlineData(false, "Pause", null)]
        public void DeactivationValueOnlyForSendingActions(bool allowPause, string action, bool? hasValue)
        {
            var node = new DeactivateNode();
            int calls = 0;
            Action create = () => node.CreateDeactivationInputs(types, "BOOL", action, true, allowPause, () => calls++);
            if (hasValue == null)
            {
                Assert.Throws<ValueObjectOutOfRangeException>(create);
                return;
            }

            create();
            Assert.Equal(action, node.DeactivateAction.Value);
            Assert.Equal(hasValue.Value, node.DeactivateValue != null);
            // The callback ran once, when the inputs were created.
            Assert.Equal(1, calls);
            // Switching to AbortAndSend creates the value with its default true, and Finish
            // removes it again.
            node.DeactivateAction.Value = DeactivateOption.AbortAndSend;
            Assert.Equal(true, node.DeactivateValue.Value);
            node.DeactivateAction.Value = DeactivateOption.Finish;
            Assert.Null(node.DeactivateValue);
        }

        [Theory]
        [InlineData(1.0, 1.0, 1e-14, true)]
        [InlineData(1e-20, 0.0, 1e-14, true)]
        [InlineData(1e10, 1e10 + 1e-5, 1e-14, true)]
        [InlineData(1.0, 1.0001, 1e-14, false)]
        [InlineData(0.0, 1e-10, 1e-14, false)]
        [InlineData(1.0, 1.05, 0.1, true)]
        public void IsCloseToComparesAbsoluteThenRelative(double self, double other, double epsilon, bool expected)
        {
            Assert.Equal(expected, self.IsCloseTo(other, epsilon));
        }

        [Theory]
        [InlineData(null, "en", "Trigger", "Start signal")]
        [InlineData(null, "zz-QQ", "Trigger", "Start signal")]
        [InlineData(null, "en", "Input3", "Input3")]
        [InlineData("Input", "en", "Input3", "Channel 3")]
        [InlineData("Output", "en", "Output2", "Result 2")]
        [InlineData("Input", "en", "Trigger", "Start signal")]
        [InlineData("Input", "en", "Unknown", "Unknown")]
        [InlineData("Missing", "en", "Missing1", "Missing1")]
        public void LocalizeUsesTextsThenPrefixThenKey(string prefix, string language, string key, string expected)
        {
            ILogicNode node = prefix == null ? (ILogicNode)new PlainNode() : new TextNode(prefix);
            Assert.Equal(expected, node.Localize(language, key));
            // Validation reports no error in any of these cases.
            Assert.False(node.Validate(language).HasError);
        }

        [Fact]
        public void DatapointGivesTypeAndMetadataOfTheInput()
        {
            var context = new TypeServiceContext();
            var metadata = new Dictionary<string, string> { { "Unit", "%" }, { "MaxValue", "100" } };
            var datapoint = (DataPointValueObject)context.Types.CreateValueObject("DATAPOINT", "dp", new DataPoint("PERCENT", metadata));

            // The input takes its type from the datapoint, and its Unit and MaxValue from the
            // metadata, with "100" read as 100.0.
            var input = (DoubleValueObject)context.CreateValueObjectFromDatapoint(TypeSystemTests.Copy(datapoint), "Value");
            Assert.Equal(new object[] { "Value", "PERCENT", "%", 100.0 }, new object[] { input.Name, input.PortType.Name, input.Unit, input.MaxValue });

            // A datapoint that has no type gives an ANY input.
            var empty = context.CreateValueObjectFromDatapoint((DataPointValueObject)context.Types.CreateValueObject("DATAPOINT", "dp"), "Value");
            Assert.Equal("ANY", empty.PortType.Name);
        }
    }
}
