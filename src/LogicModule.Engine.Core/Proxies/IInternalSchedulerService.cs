namespace LogicModule.Engine.Core.Proxies
{
    using LogicModule.ObjectModel;

    /// <summary>
    /// The engine's scheduler. Nodes reach it through a <see cref="SchedulerDomainProxy"/> in their own AppDomain.
    /// </summary>
    public interface IInternalSchedulerService : ISchedulerService
    {
    }
}
