namespace LogicModule.ObjectModel
{
    /// <summary>
    /// Marks a service that a node can request from its <see cref="INodeContext"/>.
    /// </summary>
    public interface INodeContextService
    {
    }
}
