using System;

namespace LogicModule.ObjectModel
{
    /// <summary>
    /// The result of the validation of a logic node.
    /// </summary>
    [Serializable]
    public class ValidationResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the node is in error.
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the message describing the result.
        /// </summary>
        public string Message { get; set; }
    }
}
