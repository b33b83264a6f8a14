namespace LogicModule.GdsClient
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads and writes values on the GDS server by id, asynchronously, and raises ValueChanged
    /// when the server reports a change. Each operation comes as a string-id and an int-id
    /// overload.
    /// </summary>
    public interface IGdsValueAccess
    {
        /// <summary>
        /// Raised when a value has been changed on the GDS.
        /// </summary>
        event EventHandler<ValueEventArgs> ValueChanged;

        /// <summary>
        /// Gets the value of the specified Id from the gds server.
        /// </summary>
        /// <param name="id">The id could can be an in GDS-DIN, a JSON-Id or a URN</param>
        Task<object> GetValueAsync(string id);

        /// <summary>
        /// Gets the value of the specified Id from the gds server.
        /// </summary>
        /// <param name="id">The id could can be an in GDS-DIN, a JSON-Id or a URN</param>
        Task<object> GetValueAsync(int id);

        /// <summary>
        /// Sets the value to the specified Id to the gds server.
        /// </summary>
        /// <param name="id">The id could can be an in GDS-DIN, a JSON-Id or a URN</param>
        Task SetValueAsync(string id, object value);

        /// <summary>
        /// Sets the value to the specified Id to the gds server.
        /// </summary>
        /// <param name="id">The id could can be an in GDS-DIN, a JSON-Id or a URN</param>
        Task SetValueAsync(int id, object value);
    }
}
