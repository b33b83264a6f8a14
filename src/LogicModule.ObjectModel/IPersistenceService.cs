using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// A service for persistence of volatile data.
    /// </summary>
    /// <example>This sample shows how to use the peristence service for storing the state and retrieving the state.
    /// <code>
    /// public class MyLogicNode : BaseNode {
    ///   // Port declarations.
    ///   public BoolValueObject Output { get; set; }
    ///   private IPersistenceService PersistenceService { get; set; }
    ///
    ///   protected override void Startup() {
    ///     PersistenceService = Context.GetService&lt;IPersistenceService&gt;();
    /// 
    ///     // Read values from persistent storage. Will
    ///     // return null if the key is not found in storage.
    ///     string outputString = PersistenceService.GetValue(this, Output.Name);
    ///     if (!string.IsNullOrEmpty(outputString))
    ///     {
    ///       Output.Value = Boolean.Parse(outputString);
    ///     }
    ///   }
    ///   
    ///   // Override the Execute method that is called when one or more
    ///   // registered data points changes.
    ///   protected override void Execute() {
    ///     PersistenceService.SetValue(this, Output.Name, Output.Value.ToString());
    ///   }
    /// }
    /// </code>
    /// </example>
    public interface IPersistenceService : INodeContextService
    {
        /// <summary>
        /// Sets a value in persistent storage.
        /// </summary>
        /// <param name="node">The logic node for which the value is stored.</param>
        /// <param name="key">The key of the value to store.</param>
        /// <param name="value">The new value to set.</param>
        void SetValue(ILogicNode node, string key, string value);

        /// <summary>
        /// Gets the value for a given key.  If no value is stored under the specified key,
        /// this method returns null.
        /// </summary>
        /// <param name="node">The logic node from which the value is retrieved.</param>
        /// <param name="key">The key of the value to retrieve.</param>
        /// <returns>The stored value, or null.</returns>
        string GetValue(ILogicNode node, string key);

        /// <summary>
        /// Deletes a value from persistent storage.
        /// </summary>
        /// <param name="node">The logic node from which the value is deleted.</param>
        /// <param name="key">The key of the value to delete.</param>
        void DeleteValue(ILogicNode node, string key);
    }
}
