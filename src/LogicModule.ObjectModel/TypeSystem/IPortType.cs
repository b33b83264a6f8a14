/*
 * A named port type with a base type, a value-object factory and an assignability test.
 */
namespace LogicModule.ObjectModel.TypeSystem
{
    public interface IPortType
    {
        IPortType BaseType { get; }
        string Name { get; }

        IValueObject CreateInstance();

        bool IsAssignableTo(IPortType other);
    }
}
