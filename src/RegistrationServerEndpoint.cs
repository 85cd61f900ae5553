/*
 * Record equality compares the wrapped IPEndPoint by value.
 */
using System.Net;

namespace Evvovik.Shared.Core
{
    public record RegistrationServerEndpoint(IPEndPoint EndPoint) : IRegistrationServerEndpoint;
}
