namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A token for unregistration of the sharing of a port type.
    /// </summary>
    public interface ISharedTypeToken
    {
        /// <summary>
        /// Unregister the sharing of a port type.
        /// </summary>
        void Unregister();
    }
}
