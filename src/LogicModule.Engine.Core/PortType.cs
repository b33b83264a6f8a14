namespace LogicModule.Engine.Core
{
    /// <summary>
    /// The kind of a node's port.
    /// </summary>
    public enum PortType
    {
        Input,
        Output,
        /// <summary>
        /// NodeRuntime treats Parameter ports as inputs, since it only tells Output from everything
        /// else.
        /// </summary>
        Parameter
    }
}
