namespace LogicModule.Engine.Core.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// The application values the GDS keeps for the engine.
    /// </summary>
    public interface IGdsAdapterPersistence
    {
        /// <summary>
        /// Values are strings stored under a key. Reading and deleting use the same key.
        /// </summary>
        Task SetAppValueAsync(string key, string value);

        Task<string> GetAppValueAsync(string key);

        Task DeleteAppValueAsync(string key);
    }
}
