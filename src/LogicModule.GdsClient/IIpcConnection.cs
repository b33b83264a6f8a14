/*
 * Sends and receives raw text messages, and exposes the local listening port.
 */
namespace LogicModule.GdsClient
{
    using System;

    public interface IIpcConnection : IDisposable
    {
        int ListenerPort { get; }

        void Send(string message);

        string Receive();
    }
}
