namespace LogicModule.Engine.Core.Interfaces
{
    using System;
    using System.Collections.Generic;
    using LogicModule.Engine.Core.LogicPageModel;

    /// <summary>
    /// Runs logic graphs.
    /// </summary>
    public interface ILogicRuntime : IDisposable
    {
        IEnumerable<INodeRuntime> NodeRuntimes { get; }

        /// <summary>
        /// Removes all logic graphs.
        /// </summary>
        /// <param name="newPackagesPerAppDomain">The node packages the next graphs use, per AppDomain id.</param>
        /// <returns><c>true</c> if a package loaded in the main AppDomain is no longer used, so that the engine must restart.</returns>
        bool RemoveAllLogicGraphs(IDictionary<int, IEnumerable<string>> newPackagesPerAppDomain);

        void AddLogicGraphs(IEnumerable<LogicGraph> logicGraphs);

        /// <summary>
        /// LogicRuntime's implementation must not be called twice.
        /// </summary>
        void StartupGraphRuntimeGroups();

        /// <summary>
        /// The states come back converted into dictionaries, arrays, strings and serializable
        /// values, so they can cross AppDomains.
        /// </summary>
        IList<object> GetNodeStates();
    }
}
