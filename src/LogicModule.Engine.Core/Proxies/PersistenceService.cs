/*
 * Stores, reads and deletes a node's string values as GDS application values, under a key made
 * from the node's id and the caller's key. The id comes from GetNodeId, which must be set before
 * use. If it is unset, or returns null for the node, every call throws InvalidOperationException.
 * Reads block up to the timeout, while writes and deletes are only started and not awaited.
 */
namespace LogicModule.Engine.Core.Proxies
{
    using System;
    using System.Globalization;
    using LogicModule.Engine.Core.Interfaces;
    using LogicModule.ObjectModel;

    /// <summary>
    /// Keeps the values of a node as application values of the GDS, under the node's id.
    /// </summary>
    public class PersistenceService : IPersistenceService
    {
        private readonly IGdsAdapterPersistence gdsAdapter;
        private readonly int timeout;

        public PersistenceService(IGdsAdapterPersistence gdsAdapter, int timeout)
        {
            if (gdsAdapter == null)
            {
                throw new ArgumentNullException("gdsAdapter");
            }

            this.gdsAdapter = gdsAdapter;
            this.timeout = timeout;
        }

        /// <summary>
        /// Gets or sets the function that finds the id of a node in the graphs.
        /// </summary>
        internal Func<ILogicNode, string> GetNodeId { get; set; }

        public void SetValue(ILogicNode node, string key, string value)
        {
            this.gdsAdapter.SetAppValueAsync(this.GetKey(node, key), value);
        }

        public string GetValue(ILogicNode node, string key)
        {
            var appKey = this.GetKey(node, key);
            var task = this.gdsAdapter.GetAppValueAsync(appKey);
            // The timeout is in milliseconds, and the timeout message names the full application
            // key rather than the caller's key.
            if (!task.Wait(this.timeout))
            {
                throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, LogMessages.GdsTimeout, appKey));
            }

            return task.Result;
        }

        public void DeleteValue(ILogicNode node, string key)
        {
            this.gdsAdapter.DeleteAppValueAsync(this.GetKey(node, key));
        }

        private string GetKey(ILogicNode node, string key)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // An empty key is also rejected, and it too raises ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            var nodeId = this.GetNodeId == null ? null : this.GetNodeId(node);
            if (nodeId == null)
            {
                throw new InvalidOperationException(LogMessages.NodeNotInGraph);
            }

            // For example, node id "n7" and key "count" give "n7.count"; any dots inside the key
            // are kept as they are.
            return nodeId + "." + key;
        }
    }
}
