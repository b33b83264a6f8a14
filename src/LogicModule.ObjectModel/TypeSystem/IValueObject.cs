/*
 * A named value bound to an IPortType, with a metadata dictionary. The ValueSet event reports
 * assignments. Validate and ValueEquals check candidate values, and ApplyMetadata takes
 * string-to-string metadata.
 */
namespace LogicModule.ObjectModel.TypeSystem
{
    using System.Collections.Generic;

    public interface IValueObject
    {
        event System.EventHandler<ValueChangedEventArgs> ValueSet;

        string Name { get; set; }

        IPortType PortType { get; }

        object Value { get; set; }

        bool HasValue { get; }

        bool WasSet { get; set; }

        IDictionary<string, object> Metadata { get; }

        object Validate(object value);

        bool ValueEquals(object value);

        void ApplyMetadata(IDictionary<string, string> metadata);

        void BlockGraph();
    }
}
