using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// This interface provides standard Restart and Reinitalize inputs
    /// </summary>
    public interface IReinitializable
    {
        /// <summary>
        /// Gets or sets the Restart Input
        /// </summary>
        BoolValueObject Restart { get; set; }

        /// <summary>
        /// Gets or sets the Reinitialize Input
        /// </summary>
        BoolValueObject Reinitialize { get; set; }

        /// <summary>
        /// Gets or sets the HasRestart Input
        /// </summary>
        EnumValueObject HasRestartInput { get; set; }

        /// <summary>
        /// Gets or sets the HasReinitialize Input
        /// </summary>
        EnumValueObject HasReinitializeInput { get; set; }
    }

    /// <summary>
    /// This interface specifies standard activation inputs
    /// </summary>
    /// <typeparam name="T">Activate Input Type</typeparam>
    public interface IActivatable<T> where T : IValueObject
    {
        /// <summary>
        /// Gets or sets the ActivateAction
        /// </summary>
        BoolValueObject ActivateAction { get; set; }

        /// <summary>
        /// Gets or sets the ActivateValue
        /// </summary>
        T ActivateValue { get; set; }
    }

    /// <summary>
    /// This interface specifies standard Yes/No activation inputs.
    /// </summary>
    /// <typeparam name="T1">Activate Input Type</typeparam>
    /// <typeparam name="T2">Activate Output Type</typeparam>
    /// /// <remarks>
    ///     This is primarily used for when the Binary can't be used for a value port type.  For example, the mode port doesn't accept binary port types.
    /// </remarks>
    public interface IActivatable<T1, T2> where T1 : IValueObject where T2 : IValueObject
    {
        /// <summary>
        /// Gets Active
        /// </summary>
        BoolValueObject Active { get; }

        /// <summary>
        /// Gets or sets ActivateAction
        /// </summary>
        T1 ActivateAction { get; set; }

        /// <summary>
        /// Gets or sets ActivateValue
        /// </summary>
        T2 ActivateValue { get; set; }
    }

    /// <summary>
    /// This interface specifies standard deactivation inputs
    /// </summary>
    /// <typeparam name="T">Deactivation Type</typeparam>
    public interface IDeactivatable<T> where T : IValueObject
    {
        /// <summary>
        /// Gets or sets the Deactivation Action Input
        /// </summary>
        EnumValueObject DeactivateAction { get; set; }

        /// <summary>
        /// Gets or sets the Deactivation Value Input
        /// </summary>
        T DeactivateValue { get; set; }
    }
}
