/*
 * Turns discovery messages from the shared discovery member into events about registration servers
 * and services, and offers an asynchronous server lookup. The constructor attaches HandleRequest
 * to DiscoveryMember.HandleRequest, and Dispose detaches it. Each message first passes a filter
 * that drops the client's own traffic. It is then matched against four lifecycle commands.
 * Anything not handled there goes to the base CollectResponses, and a message that is still
 * unhandled and unexpected is logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Evvovik.Discovery.Client.Commands;
using Evvovik.Discovery.Client.Open;
using Evvovik.Discovery.Client.Utility;
using Evvovik.Discovery.DTO;
using Evvovik.Shared.Core;
using Command = Evvovik.Discovery.DTO.Command;

namespace Evvovik.Discovery
{
    /// <inheritdoc />
    public class DiscoveryClient : DiscoveryClientBase, IDiscoveryClient
    {
        public event EventHandler<DiscoveryClientEventArgs> ServerStarted;
        public event EventHandler<DiscoveryClientEventArgs> ServerShutdown;
        public event EventHandler<DiscoveryClientServiceEventArgs> ServiceUp;
        public event EventHandler<DiscoveryClientServiceEventArgs> ServiceDown;

        public DiscoveryClient(IPEndPoint broadcastEndPoint, ILogger<DiscoveryClient> logger) : base(broadcastEndPoint, logger)
        {
            // The subscription lasts until Dispose, and the member holds a reference to this
            // client until then.
            DiscoveryMember.HandleRequest += HandleRequest;
        }

        public IReadOnlyCollection<IPAddress> LocalAddresses => DiscoveryMember.LocalAddresses;

        public async Task<List<IRegistrationServerEndpoint>> GetServers(CancellationToken cancellationToken = default)
        {
            // Passes DiscoverServer and Acknowledge, with null as the third argument and the
            // caller's token, to the base GetEndpoints.
            return await GetEndpoints(Command.DiscoverServer, Command.Acknowledge, null, cancellationToken);
        }

        private void HandleRequest(object sender, DiscoveryRequestEventArgs eventArgs)
        {
            if (eventArgs.Command == null)
            {
                throw new ArgumentNullException(nameof(eventArgs.Command));
            }

            // Drops messages whose payload sender equals this client's own member id, so its own
            // broadcasts raise no events.
            if (eventArgs.Payload.Sender == DiscoveryMemberId)
            {
                return;
            }

            // Commands are matched by reference, so only the shared Command instances are
            // recognized. If a subscriber throws, the exception leaves before SetRequestHandled
            // runs.
            if (TryGetEndpoint(eventArgs, out var srsEndpoint))
            {
                if (ReferenceEquals(eventArgs.Command, Command.ServerUp))
                {
                    ServerStarted?.Invoke(this, new DiscoveryClientEventArgs(srsEndpoint));
                    eventArgs.SetRequestHandled();
                }
                else if (ReferenceEquals(eventArgs.Command, Command.ServerShutdown))
                {
                    ServerShutdown?.Invoke(this, new DiscoveryClientEventArgs(srsEndpoint));
                    eventArgs.SetRequestHandled();
                }
                else if (ReferenceEquals(eventArgs.Command, Command.ServiceUp))
                {
                    ServiceUp?.Invoke(this, new DiscoveryClientServiceEventArgs(srsEndpoint, eventArgs.Payload.ServiceName));
                    eventArgs.SetRequestHandled();
                }
                else if (ReferenceEquals(eventArgs.Command, Command.ServiceDown))
                {
                    ServiceDown?.Invoke(this, new DiscoveryClientServiceEventArgs(srsEndpoint, eventArgs.Payload.ServiceName));
                    eventArgs.SetRequestHandled();
                }
            }

            // Only messages that none of the four event branches handled reach CollectResponses.
            if (!eventArgs.IsRequestHandled)
            {
                CollectResponses(eventArgs);
            }

            // DiscoverServer and AcknowledgeAnotherServer never cause a warning. Other messages
            // cause one only if they stayed unhandled and no endpoint was resolved.
            if (!eventArgs.IsRequestHandled && !ReferenceEquals(eventArgs.Command, Command.DiscoverServer) &&
                !ReferenceEquals(eventArgs.Command, Command.AcknowledgeAnotherServer) && srsEndpoint == null)
            {
                Logger.LogWarning("Discovery client received invalid message: {@DiscoveryRequestEventArgs}", eventArgs);
            }
        }

        private bool TryGetEndpoint(DiscoveryRequestEventArgs eventArgs, out IRegistrationServerEndpoint srsEndpoint)
        {
            if (eventArgs == null)
            {
                throw new ArgumentNullException(nameof(eventArgs));
            }

            return TryGetEndpoint(eventArgs.Payload, eventArgs.RemoteEndPoint, out srsEndpoint);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Detaching here stops further HandleRequest calls into this instance.
            DiscoveryMember.HandleRequest -= HandleRequest;
        }
    }
}
