/*
 * Wraps one UDP socket that sends JSON payloads to the broadcast endpoint and raises HandleRequest
 * for every datagram it receives on that port. Receiving starts in the constructor on a background
 * task and runs until the socket is disposed. Handlers run one at a time on that task, so a slow
 * handler delays the next datagram.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Evvovik.Discovery.Client.Commands;
using Evvovik.Discovery.DTO;

namespace Evvovik.Discovery.Client.Open
{
    public class DiscoveryMember : IDisposable
    {
        private readonly IPEndPoint broadcastEndPoint;
        private readonly ILogger logger;
        private readonly UdpClient udpClient = new() { EnableBroadcast = true };

        public DiscoveryMember(IPEndPoint broadcastEndPoint, ILogger logger)
        {
            this.broadcastEndPoint = broadcastEndPoint;
            this.logger = logger;
            // Address reuse must be set before Bind; it lets several members on one host, such as
            // a client and a test server, bind the same port.
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastEndPoint.Port));
            // The task is not awaited; once Dispose closes the socket, ReceiveAsync fails outside
            // the try, which ends the task without logging.
            Task.Run(ReceiveLoop);
        }

        public event EventHandler<DiscoveryRequestEventArgs> HandleRequest;

        /// <summary>
        /// Recomputed on every read; it includes loopback and IPv6 addresses.
        /// </summary>
        public IReadOnlyCollection<IPAddress> LocalAddresses => NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
            .Select(unicastAddress => unicastAddress.Address).ToList();

        public Task Broadcast(DiscoveryPayload payload) =>
            udpClient.SendAsync(JsonSerializer.SerializeToUtf8Bytes(payload), broadcastEndPoint).AsTask();

        private async Task ReceiveLoop()
        {
            // Dispose closes the socket, which ends the loop.
            while (true)
            {
                var result = await udpClient.ReceiveAsync();
                try
                {
                    // Malformed JSON throws here, and so does any exception from a handler. Both
                    // are caught below, so one bad datagram does not stop the loop.
                    var payload = JsonSerializer.Deserialize<DiscoveryPayload>(result.Buffer);
                    HandleRequest?.Invoke(this, new DiscoveryRequestEventArgs { Payload = payload, RemoteEndPoint = result.RemoteEndPoint });
                }
                catch (Exception exception)
                {
                    logger.LogWarning(exception, "Dropped a datagram from {RemoteEndPoint}", result.RemoteEndPoint);
                }
            }
        }

        public void Dispose() => udpClient.Dispose();
    }
}
