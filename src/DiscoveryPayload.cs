/*
 * JSON message carried in each datagram; Port 0 means no endpoint is given.
 */
namespace Evvovik.Discovery.DTO
{
    public class DiscoveryPayload
    {
        public Command Command { get; set; }

        public Guid Sender { get; set; }

        public string ServiceName { get; set; }

        public int Port { get; set; }
    }
}
