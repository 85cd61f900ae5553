/*
 * Gives the address and port reported for a discovered server.
 */
using System.Net;

namespace Evvovik.Shared.Core
{
    public interface IRegistrationServerEndpoint
    {
        IPEndPoint EndPoint { get; }
    }
}
