/*
 * Base class for a client that owns a DiscoveryMember on the broadcast endpoint and a random id
 * for its own messages. GetEndpoints broadcasts a request and, for one second, gathers the replies
 * handed to it through CollectResponses. Nothing in this class calls CollectResponses, so replies
 * arrive only when a derived class forwards received events to it.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.Logging;
using Evvovik.Discovery.Client.Commands;
using Evvovik.Discovery.Client.Open;
using Evvovik.Discovery.DTO;
using Evvovik.Shared.Core;

namespace Evvovik.Discovery.Client.Utility
{
    public abstract class DiscoveryClientBase : IDisposable
    {
        protected DiscoveryClientBase(IPEndPoint broadcastEndPoint, ILogger logger)
        {
            Logger = logger;
            DiscoveryMember = new DiscoveryMember(broadcastEndPoint, logger);
        }

        /// <summary>
        /// Holds one collector per running GetEndpoints call, so overlapping queries each see every
        /// forwarded event.
        /// </summary>
        private event Action<DiscoveryRequestEventArgs> PendingQueries;

        protected DiscoveryMember DiscoveryMember { get; }

        protected Guid DiscoveryMemberId { get; } = Guid.NewGuid();

        protected ILogger Logger { get; }

        protected async Task<List<IRegistrationServerEndpoint>> GetEndpoints(Command request, Command response,
            string serviceName, CancellationToken cancellationToken)
        {
            // A concurrent queue is used because the collector runs on whichever thread raises the
            // event, not on the awaiting caller's thread.
            var endpoints = new ConcurrentQueue<IRegistrationServerEndpoint>();
            Action<DiscoveryRequestEventArgs> collect = eventArgs =>
            {
                // A reply counts only if its command is the expected instance and it carries a
                // non-zero port.
                if (ReferenceEquals(eventArgs.Command, response) &&
                    TryGetEndpoint(eventArgs.Payload, eventArgs.RemoteEndPoint, out var endpoint))
                {
                    endpoints.Enqueue(endpoint);
                    eventArgs.SetRequestHandled();
                }
            };
            PendingQueries += collect;
            try
            {
                await DiscoveryMember.Broadcast(new DiscoveryPayload { Command = request, Sender = DiscoveryMemberId, ServiceName = serviceName });
                // On cancellation the delay throws, so the caller gets an exception instead of a
                // partial list.
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
            }
            finally
            {
                // Removing the collector in finally stops late replies from being added and drops
                // the handler whether the wait completed or was cancelled.
                PendingQueries -= collect;
            }

            // Two answers from one server stay as two entries.
            return endpoints.ToList();
        }

        protected void CollectResponses(DiscoveryRequestEventArgs eventArgs) => PendingQueries?.Invoke(eventArgs);

        protected bool TryGetEndpoint(DiscoveryPayload payload, IPEndPoint remoteEndPoint, out IRegistrationServerEndpoint endpoint)
        {
            endpoint = payload.Port == 0 ? null : new RegistrationServerEndpoint(new IPEndPoint(remoteEndPoint.Address, payload.Port));
            return endpoint != null;
        }

        public virtual void Dispose() => DiscoveryMember.Dispose();
    }
}
