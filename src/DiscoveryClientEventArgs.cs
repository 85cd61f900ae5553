/*
 * Carries the registration server endpoint for server events, and the constructor rejects a null
 * endpoint with ArgumentNullException.
 */
using Evvovik.Shared.Core;

namespace Evvovik.Discovery
{
    public class DiscoveryClientEventArgs : EventArgs
    {
        public DiscoveryClientEventArgs(IRegistrationServerEndpoint endPoint)
        {
            EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
        }

        public IRegistrationServerEndpoint EndPoint { get; }
    }
}
