/*
 * Creates the runtime of a node from its description.
 */
namespace LogicModule.Engine.Core.Interfaces
{
    using LogicModule.Engine.Core.LogicPageModel;

    internal interface INodeRuntimeFactory
    {
        INodeRuntime CreateNodeRuntime(NodeDescription description);
    }
}
