/*
 * Builds a typed input port from a datapoint. When the datapoint holds a value, the type service
 * creates a value object of its port type and copies its metadata onto it. Otherwise an untyped
 * "any" port with the same name is returned.
 */
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// Datapoint Helper methods
    /// </summary>
    public static class DatapointHelpers
    {
        /// <summary>
        /// Creates an Input from the requested Datapoint
        /// </summary>
        public static IValueObject CreateValueObjectFromDatapoint(this INodeContext context, DataPointValueObject datapoint, string name)
        {
            var typeService = context.GetService<ITypeService>();
            if (datapoint.HasValue)
            {
                // Converts the wrapper to its DataPoint, which supplies both the port type and the
                // metadata.
                DataPoint datapointValue = datapoint;
                IValueObject convertedValue = typeService.CreateValueObject(datapointValue.PortType, name, null);
                convertedValue.ApplyMetadata(datapointValue.Metadata);

                return convertedValue;
            }

            return typeService.CreateValueObject("any", name, null);
        }
    }
}
