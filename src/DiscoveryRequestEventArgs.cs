/*
 * Data for one received datagram and its sender; once SetRequestHandled marks it handled, nothing
 * here clears the flag.
 */
using System.Net;
using Evvovik.Discovery.DTO;

namespace Evvovik.Discovery.Client.Commands
{
    public class DiscoveryRequestEventArgs : EventArgs
    {
        public Command Command => Payload.Command;

        public DiscoveryPayload Payload { get; init; }

        public IPEndPoint RemoteEndPoint { get; init; }

        public bool IsRequestHandled { get; private set; }

        public void SetRequestHandled() => IsRequestHandled = true;
    }
}
