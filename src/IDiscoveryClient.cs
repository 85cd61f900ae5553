/*
 * Discovery client contract with four events for servers starting or shutting down and services
 * going up or down. It exposes the local IP addresses and an asynchronous, cancellable query that
 * returns registration server endpoints. Implementations are disposable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Shared.Core;

namespace Evvovik.Discovery
{
    public interface IDiscoveryClient : IDisposable
    {
        event EventHandler<DiscoveryClientEventArgs> ServerStarted;
        event EventHandler<DiscoveryClientEventArgs> ServerShutdown;
        event EventHandler<DiscoveryClientServiceEventArgs> ServiceUp;
        event EventHandler<DiscoveryClientServiceEventArgs> ServiceDown;

        IReadOnlyCollection<IPAddress> LocalAddresses { get; }

        Task<List<IRegistrationServerEndpoint>> GetServers(CancellationToken cancellationToken = default);
    }
}
