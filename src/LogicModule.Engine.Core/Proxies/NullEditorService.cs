namespace LogicModule.Engine.Core.Proxies
{
    using LogicModule.ObjectModel;
    using LogicModule.ObjectModel.TypeSystem;

    /// <summary>
    /// The editor service of a device, where no logic editor runs: nodes may call it, and what they ask of the
    /// editor has no effect.
    /// </summary>
    public class NullEditorService : IEditorService
    {
        public void ClearAllSharedTypeRegistration(ILogicNode node)
        {
            // No editor shares types on a device.
        }

        public ISharedTypeToken RegisterSharedType(ILogicNode node, params IValueObject[] ports)
        {
            // Each call returns a new token whose Unregister does nothing, so nodes can always
            // unregister without checking for null.
            return new NullSharedTypeToken();
        }

        public void SetNodeName(ILogicNode node, string newName)
        {
            // No editor shows node names on a device.
        }

        private sealed class NullSharedTypeToken : ISharedTypeToken
        {
            public void Unregister()
            {
                // Nothing was registered.
            }
        }
    }
}
