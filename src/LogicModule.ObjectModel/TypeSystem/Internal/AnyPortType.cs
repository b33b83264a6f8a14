namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// A port type implementation for <see cref="AnyValueObject"/>.
    /// </summary>
    public class AnyPortType : PortType<object>
    {
        /// <summary>
        /// Passes a null base type, so IsAssignableTo can only match this type's own name and the
        /// chain ends here.
        /// </summary>
        internal AnyPortType(string name)
            : base(name, null)
        {
        }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            return new AnyValueObject(this);
        }
    }
}
