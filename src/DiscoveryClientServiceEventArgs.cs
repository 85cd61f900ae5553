/*
 * Adds a service name to the server event data for service events, and the constructor rejects a
 * null endpoint or a null name with ArgumentNullException.
 */
using Evvovik.Shared.Core;

namespace Evvovik.Discovery
{
    public class DiscoveryClientServiceEventArgs : DiscoveryClientEventArgs
    {
        public DiscoveryClientServiceEventArgs(IRegistrationServerEndpoint endPoint, string serviceName) : base(
            endPoint)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
        }

        public string ServiceName { get; }
    }
}
