/*
 * Contract for the watchdog link: register, unregister, report status and answer heartbeats, with
 * events for heartbeat and halt requests, responses and errors.
 */
namespace LogicModule.GdsClient
{
    using System;

    public interface IIpcClient : IDisposable
    {
        event EventHandler<EventArgs> HeartbeatRequested;

        event EventHandler<ErrorEventArgs> ErrorOccurred;

        event EventHandler<ResponseEventArgs> ResponseReceived;

        event EventHandler<EventArgs> HaltRequested;

        void Register();

        void Unregister();

        void ReportStatus(IpcStatus state);

        void HeartbeatResponse();
    }
}
