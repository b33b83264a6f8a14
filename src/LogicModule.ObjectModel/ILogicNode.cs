using LogicModule.ObjectModel.TypeSystem.Registration;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A logic node with validation and type registration support.
    /// </summary>
    public interface ILogicNode
    {
        /// <summary>
        /// Execute the logic after all input values are assigned.
        /// </summary>
        void Execute();

        /// <summary>
        /// Called when the logic node is created. Invoked once on each instance of a logic node.
        /// </summary>
        void Startup();

        /// <summary>
        /// Localizes the specified value.
        /// </summary>
        /// <param name="language">The language for the localization.</param>
        /// <param name="key">The key of the string to localize.</param>
        /// <returns>The localized string, 3-letter language sensitive.</returns>
        string Localize(string language, string key);

        /// <summary>
        /// Validates the instance of this node.
        /// </summary>
        /// <param name="language">The language to use when formatting validation messages.</param>
        /// <returns>The result of the validation, containing warnings and errors.</returns>
        ValidationResult Validate(string language);
    }
}
