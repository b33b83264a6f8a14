namespace LogicModule.ObjectModel.TypeSystem.Internal
{
    /// <summary>
    /// A port type implementation for <see cref="DoubleValueObject"/>.
    /// </summary>
    public class DoublePortType : PortType<double>
    {
        /// <summary>
        /// Assignability to another type depends only on the names along this baseType chain, not
        /// on the double value type.
        /// </summary>
        internal DoublePortType(string name, IPortType baseType)
            : base(name, baseType)
        {
        }

        /// <summary>
        /// Creates an instance of an <see cref="IValueObject">IValueObject</see> with a specific type
        /// </summary>
        /// <returns>A new instance of an <see cref="IValueObject">IValueObject</see>.</returns>
        public override IValueObject CreateInstance()
        {
            return new DoubleValueObject(this);
        }
    }
}
