/*
 * Carries IPC text as ASCII UDP datagrams on the loopback interface. Each instance binds its own
 * port derived from the application id and sends to the watchdog port. Receive updates the
 * destination to the last loopback sender, so replies go back to whoever spoke last.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    public class IpcConnection : IIpcConnection
    {
        private const int WatchdogPort = 1901;
        private const int BasePort = 1900;

        private IPEndPoint watchdogEndPoint;
        private UdpClient udpClient;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "1900+applicationId", Justification = "1900+byte can't overflow")]
        public IpcConnection(byte applicationId)
        {
            this.watchdogEndPoint = new IPEndPoint(IPAddress.Loopback, WatchdogPort);
            // A byte id keeps the port between 1900 and 2155; id 5 listens on 1905, next to the
            // watchdog's 1901.
            this.ListenerPort = BasePort + applicationId;
            this.udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, this.ListenerPort));
        }

        public int ListenerPort { get; private set; }

        public void Send(string message)
        {
            var data = Encoding.ASCII.GetBytes(message);
            this.udpClient.Send(data, data.Length, this.watchdogEndPoint);
        }

        public string Receive()
        {
            if (this.udpClient == null)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            var sender = new IPEndPoint(IPAddress.Loopback, 0);
            var data = this.udpClient.Receive(ref sender);

            // Datagrams from a non-loopback sender are dropped by returning null, which
            // IpcClient's loop skips as empty.
            if (!IPAddress.IsLoopback(sender.Address))
            {
                return null;
            }

            // Later sends go to this sender's address and port instead of the fixed watchdog
            // endpoint.
            this.watchdogEndPoint = sender;
            return Encoding.ASCII.GetString(data);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.udpClient != null)
            {
                try
                {
                    this.udpClient.Close();
                }
                catch (SocketException)
                {
                }

                // Clearing the client makes later Receive calls throw ObjectDisposedException,
                // which stops IpcClient's receive loop; a second Dispose does nothing.
                this.udpClient = null;
            }
        }
    }
}
