using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A service for the logic editor, not for logic programming use.
    /// </summary>
    public interface IEditorService : INodeContextService
    {
        /// <summary>
        /// Clears the type registration.
        /// </summary>
        /// <param name="node">The node.</param>
        void ClearAllSharedTypeRegistration(ILogicNode node);

        /// <summary>
        /// Registers the shared type.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="ports">The ports.</param>
        /// <returns>A token for unregistering the shared type.</returns>
        ISharedTypeToken RegisterSharedType(ILogicNode node, params IValueObject[] ports);

        /// <summary>
        /// Sets the name of the node.
        /// </summary>
        /// <param name="node">The node to set the name for.</param>
        /// <param name="newName">The new name of the node.</param>
        void SetNodeName(ILogicNode node, string newName);
    }
}
