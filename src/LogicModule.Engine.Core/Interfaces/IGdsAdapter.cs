namespace LogicModule.Engine.Core.Interfaces
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The engine's access to the datapoints and events of the GDS.
    /// </summary>
    public interface IGdsAdapter
    {
        /// <summary>
        /// A callback is removed by passing the same delegate to UnregisterCallback.
        /// </summary>
        void RegisterCallback(string address, Action<string, object> callback);

        void UnregisterCallback(string address, Action<string, object> callback);

        Task<object> GetValueAsync(string address);

        Task SetValueAsync(string address, object value);

        void SendApplicationEvent(object message);
    }
}
