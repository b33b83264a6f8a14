namespace LogicModule.GdsClient
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Provides the value and key (id) for the notification.
    /// </summary>
    public class ValueEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueEventArgs"/> class.
        /// </summary>
        /// <param name="id">The id or key of the event.</param>
        /// <param name="value">The value of the id.</param>
        public ValueEventArgs(string id, object value)
        {
            // Id and Value have public setters, so a handler can change them after construction,
            // and the other handlers of the same event then see the new values.
            this.Id = id;
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the id or the key which informs about the event.
        /// </summary>
        /// <value>The id or key.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the value of the id or key.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // The invariant culture makes numbers format the same on every machine, so 1.5 stays
            // "1.5". A null Id or Value prints as empty quotes, as in Id: '7', Value: ''.
            return string.Format(CultureInfo.InvariantCulture, "Id: '{0}', Value: '{1}'", this.Id, this.Value);
        }
    }
}
