/*
 * Loads a node type from an assembly file, records which of its properties carry port attributes
 * and finds its constructor that takes an INodeContext. It then uses that reflection data to build
 * node runtimes, apply configuration values to input and parameter ports, and list the value
 * objects behind each port. The constructor runs InitPorts once, and the sorted portProperties
 * array it fills is shared by CreateNodeRuntime, ApplyConfiguration and GetPorts.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Interfaces;
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// Holds reflections data for a specific node.
    /// </summary>
    public class NodeReflectionData
    {
        /// <summary>
        /// Puts positive init orders first in ascending order, followed by zero and negative ones;
        /// used only when portProperties is sorted.
        /// </summary>
        private readonly IComparer<int> orderComparer = new PortOrderComparer();

        /// <summary>
        /// One entry per property that has a parameter, input or output attribute, pairing the
        /// attribute-derived port metadata with the property used to read the value.
        /// </summary>
        private Tuple<Port, PropertyInfo>[] portProperties;
        private ConstructorInfo logicNodeConstructor;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeReflectionData" /> class.
        /// </summary>
        /// <param name="nodeTypeName">Name of the node type.</param>
        /// <param name="assemblyPath">Absolute or relative (to current path) path of the library to load the node from.</param>
        /// <exception cref="ArgumentNullException">The name of the node type is invalid.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Reflection.Assembly.LoadFrom", Justification = "necessary for functionality")]
        public NodeReflectionData(string nodeTypeName, string assemblyPath)
        {
            // Only the type name is checked here; an invalid assemblyPath fails inside
            // Assembly.LoadFrom.
            if (String.IsNullOrEmpty(nodeTypeName))
            {
                throw new ArgumentNullException("nodeTypeName", LogMessages.NodeTypeArgumentIsNull);
            }

            // Passing true makes GetType throw when the type is missing, so InitPorts never
            // receives null.
            Type type = Assembly.LoadFrom(assemblyPath).GetType(nodeTypeName, true);
            this.InitPorts(type);
        }

        /// <summary>
        /// Creates a node runtime for the node type described by this NodeReflectionData instance.
        /// Note that the caller is responsible to dispose the returned node runtime.
        /// </summary>
        /// <param name="context">The node context.</param>
        /// <param name="configuration">The configuration of this node.</param>
        /// <returns>A NodeRuntime instance.</returns>
        /// <exception cref="Exception">Thrown if the configuration does not apply correctly to the node.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposing seems to be correct.")]
        public INodeRuntime CreateNodeRuntime(INodeContext context, IDictionary<string, object> configuration)
        {
            ILogicNode model;
            try
            {
                // Reflection wraps anything the node constructor throws in a
                // TargetInvocationException; the inner exception is unwrapped so the node's own
                // error is reported.
                model = (ILogicNode)this.logicNodeConstructor.Invoke(new object[] { context });
            }
            catch (TargetInvocationException ex)
            {
                throw new LogicNodeException(
                    string.Format(CultureInfo.InvariantCulture, LogMessages.FailingConstructorError, ex.InnerException),
                    ex.InnerException);
            }

            NodeRuntime nodeRuntime = null;
            try
            {
                // Configuration is applied before the NodeRuntime exists, so a configuration
                // failure leaves nodeRuntime null and the catch block disposes the model directly.
                this.ApplyConfiguration(model, configuration);
                nodeRuntime = new NodeRuntime(context);
                nodeRuntime.Initialize(model, this);
                return nodeRuntime;
            }
            catch
            {
                // Once a NodeRuntime has been created, only the runtime is disposed here, not the
                // model itself.
                if (nodeRuntime != null)
                {
                    nodeRuntime.Dispose();
                }
                else
                {
                    var disposable = model as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Retrieves a list of port-values for the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The ports and values.</returns>
        public IList<Tuple<Port, IValueObject>> GetPorts(ILogicNode node)
        {
            // The predicate accepts every port, so inputs, parameters and outputs are all
            // returned.
            return this.GetPorts(node, port => true);
        }

        /// <summary>
        /// Retrieves a list of parameter-values for the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="predicate">The predicate on Port type properties.</param>
        /// <returns>The parameter list.</returns>
        public IList<Tuple<Port, IValueObject>> GetPorts(ILogicNode node, Func<Port, bool> predicate)
        {
            List<Tuple<Port, IValueObject>> list = new List<Tuple<Port, IValueObject>>();
            // Values are read from the node on every call, in init order. A property whose value
            // is enumerable yields one entry per element, and each element is cast to
            // IValueObject. A value that is neither enumerable nor an IValueObject, including
            // null, adds nothing.
            foreach (var tuple in this.portProperties.Where(tuple => predicate(tuple.Item1)))
            {
                object value = tuple.Item2.GetValue(node, new object[0]);
                if (value is IEnumerable)
                {
                    foreach (IValueObject valueObject in (IEnumerable)value)
                    {
                        // The port takes its name and type from the value object rather than from
                        // the property, so each element of a collection property gets its own
                        // port.
                        list.Add(new Tuple<Port, IValueObject>(CreatePort(tuple, valueObject), valueObject));
                    }
                }
                else if (value is IValueObject)
                {
                    IValueObject valueObject = (IValueObject)value;
                    list.Add(new Tuple<Port, IValueObject>(CreatePort(tuple, valueObject), valueObject));
                }
            }

            return list;
        }

        /// <summary>
        /// Applies the configuration to the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="configuration">The configuration.</param>
        /// <exception cref="InvalidConfigurationException">A value object name from configuration was not applicable to the specified node.</exception>
        /// <exception cref="LogicNodeException">There was an error while setting a port value.</exception>
        public void ApplyConfiguration(ILogicNode node, IDictionary<string, object> configuration)
        {
            if (configuration == null)
            {
                return;
            }

            // Works on a copy so the caller's dictionary stays unchanged; names are removed as
            // they are applied, and whatever remains at the end matched no port.
            var toApply = new Dictionary<string, object>(configuration);

            // Parameter and input ports can be configured; output ports are skipped.
            var inputProperties = this.portProperties.Where(tuple => tuple.Item1.InputOrOutput != PortType.Output);

            foreach (var tuple in inputProperties)
            {
                object value = tuple.Item2.GetValue(node, new object[0]);
                if (value is IEnumerable)
                {
                    foreach (IValueObject valueObject in (IEnumerable)value)
                    {
                        FindConfigAndApply(valueObject, toApply);
                    }
                }
                else if (value is IValueObject)
                {
                    IValueObject valueObject = value as IValueObject;
                    FindConfigAndApply(valueObject, toApply);
                }
            }

            // Example: with configuration {"A": 1, "B": 2} and a node exposing only a value object
            // named A, A is set and removed, B remains, and the exception message ends with " B".
            if (toApply.Count > 0)
            {
                var builder = new StringBuilder(LogMessages.NotApplicableMembersError);
                foreach (string memberName in toApply.Keys)
                {
                    builder.Append(' ');
                    builder.Append(memberName);
                }

                throw new InvalidConfigurationException(builder.ToString(), toApply.Keys);
            }
        }

        private static void FindConfigAndApply(IValueObject valueObject, Dictionary<string, object> toApply)
        {
            try
            {
                object config;
                // The lookup uses the default string comparer, so names must match exactly,
                // including case. If two value objects share a name, only the first one in init
                // order receives the value, because the key is removed once it has been applied.
                if (toApply.TryGetValue(valueObject.Name, out config))
                {
                    valueObject.Value = config;
                    toApply.Remove(valueObject.Name);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by the value object's Value setter, is
                // reported with the value object's name.
                throw new LogicNodeException(string.Format(CultureInfo.InvariantCulture, LogMessages.ApplyConfigurationError, valueObject.Name, e), e);
            }
        }

        /// <summary>
        /// Copies the attribute-derived settings from the template port but fills in the name and
        /// type from the value object, creating a new port each time so the template stays
        /// unchanged.
        /// </summary>
        private static Port CreatePort(Tuple<Port, PropertyInfo> tuple, IValueObject valueObject)
        {
            var port = new Port
            {
                DisplayOrder = tuple.Item1.DisplayOrder,
                InitOrder = tuple.Item1.InitOrder,
                InputOrOutput = tuple.Item1.InputOrOutput,
                IsInputAsDefault = tuple.Item1.IsInputAsDefault,
                IsDefaultShown = tuple.Item1.IsDefaultShown,
                IsRequired = tuple.Item1.IsRequired,
                IsTitleParameter = tuple.Item1.IsTitleParameter,
                Name = valueObject.Name,
                PortTypeName = valueObject.PortType.Name
            };

            foreach (string sameTypeName in tuple.Item1.SameTypes)
            {
                port.SameTypes.Add(sameTypeName);
            }

            return port;
        }

        private void InitPorts(Type nodeType)
        {
            var ports = new List<Tuple<Port, PropertyInfo>>();

            // Non-public properties are included as well. Only the first PortAttribute found,
            // inherited ones included, decides the port kind.
            foreach (PropertyInfo propertyInfo in nodeType.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                var port = new Port();

                object attribute = propertyInfo.GetCustomAttributes(typeof(PortAttribute), true).FirstOrDefault();

                // An attribute that is not a parameter, input or output attribute, or a property
                // with no port attribute at all, is skipped by the continue below.
                ParameterAttribute parameterAttribute = attribute as ParameterAttribute;
                if (parameterAttribute != null)
                {
                    port.InputOrOutput = PortType.Parameter;
                    port.IsTitleParameter = parameterAttribute.AsTitle;
                    port.InitOrder = parameterAttribute.InitOrder;
                }
                else
                {
                    InputAttribute inputAttribute = attribute as InputAttribute;
                    if (inputAttribute != null)
                    {
                        port.InputOrOutput = PortType.Input;
                        port.IsInputAsDefault = inputAttribute.IsInput;
                        port.InitOrder = inputAttribute.InitOrder;
                    }
                    else if (attribute is OutputAttribute)
                    {
                        port.InputOrOutput = PortType.Output;
                    }
                    else
                    {
                        continue;
                    }
                }

                // The cast holds because GetCustomAttributes was filtered to PortAttribute, and
                // attribute is not null on this path.
                var portAttribute = (PortAttribute)attribute;
                port.DisplayOrder = portAttribute.DisplayOrder;
                port.IsDefaultShown = portAttribute.IsDefaultShown;
                port.IsRequired = portAttribute.IsRequired;

                ports.Add(new Tuple<Port, PropertyInfo>(port, propertyInfo));
            }

            // OrderBy is stable, so ports with equal init orders keep the order in which
            // reflection returned them. Example: init orders 3, 0, 1, -2 sort to 1, 3, -2, 0.
            this.portProperties = ports.OrderBy(prop => prop.Item1.InitOrder, this.orderComparer).ToArray();

            // GetConstructor with a type array finds only a public instance constructor, so a node
            // type without one is rejected here.
            this.logicNodeConstructor = nodeType.GetConstructor(new[] { typeof(INodeContext) });
            if (this.logicNodeConstructor == null)
            {
                throw new LogicNodeException(
                    string.Format(CultureInfo.InvariantCulture, LogMessages.ConstructorLoadingError, nodeType));
            }
        }

        internal sealed class PortOrderComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                if (x == y)
                {
                    return 0;
                }

                // Example: Compare(5, 0) returns -1 and Compare(0, 5) returns 1, so 5 sorts before
                // 0; two non-positive values, such as -2 and 0, fall through to an ordinary
                // comparison.
                if (y <= 0 && x > 0)
                {
                    return -1;
                }

                if (x <= 0 && y > 0)
                {
                    return 1;
                }

                return x.CompareTo(y);
            }
        }
    }
}
