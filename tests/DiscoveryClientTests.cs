/*
 * Tests a DiscoveryClient against a second DiscoveryMember, Server, that shares the client's
 * loopback broadcast address and port and plays the server side. The client records each event it
 * raises as a string in Seen, in arrival order. Each test uses its own port so that broadcasts
 * from one test do not reach another.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using Evvovik.Discovery.Client.Open;
using Evvovik.Discovery.DTO;
using Xunit;

namespace Evvovik.Discovery.Tests
{
    public class Client : DiscoveryClient
    {
        public readonly BlockingCollection<string> Seen = new();
        public readonly DiscoveryMember Server;

        public Client(int port) : base(new IPEndPoint(IPAddress.Parse("127.255.255.255"), port), NullLogger<DiscoveryClient>.Instance)
        {
            Server = new DiscoveryMember(new IPEndPoint(IPAddress.Parse("127.255.255.255"), port), NullLogger.Instance);
            ServerStarted += (sender, e) => Seen.Add("ServerStarted " + e.EndPoint.EndPoint);
            ServerShutdown += (sender, e) => Seen.Add("ServerShutdown " + e.EndPoint.EndPoint);
            ServiceUp += (sender, e) => Seen.Add("ServiceUp " + e.ServiceName);
            ServiceDown += (sender, e) => Seen.Add("ServiceDown " + e.ServiceName);
        }

        /// <summary>
        /// With own set, the message is sent from the client's own member using the client's own
        /// id; otherwise it comes from Server with a new id each time. ServiceName is always "a".
        /// </summary>
        public Task Send(Command command, int serverPort, bool own = false) => (own ? DiscoveryMember : Server).Broadcast(
            new DiscoveryPayload { Command = command, Sender = own ? DiscoveryMemberId : Guid.NewGuid(), Port = serverPort, ServiceName = "a" });
    }

    public class DiscoveryClientTests
    {
        [Fact]
        public async Task GetServersListsTheServersThatAcknowledge()
        {
            var client = new Client(47101);
            client.Server.HandleRequest += (sender, e) =>
            {
                if (ReferenceEquals(e.Command, Command.DiscoverServer))
                {
                    client.Send(Command.Acknowledge, 5001).Wait();
                }
            };

            Assert.Equal("127.0.0.1:5001", Assert.Single(await client.GetServers()).EndPoint.ToString());
            // A client on port 47102 whose Server has no handler receives no acknowledgement, so
            // its list is empty.
            Assert.Empty(await new Client(47102).GetServers());
            Assert.Contains(IPAddress.Loopback, client.LocalAddresses);
        }

        [Fact]
        public async Task EventsComeFromOtherServersUntilDispose()
        {
            var client = new Client(47103);
            // The message from the client's own id, the one with port 0 and the one with a null
            // command must raise no events; otherwise they would be among the first four events
            // taken below and the comparison would fail.
            await client.Send(Command.ServerUp, 1, own: true);
            await client.Send(Command.ServerUp, 0);
            await client.Send(null, 5003);
            foreach (var command in new[] { Command.ServerUp, Command.ServiceUp, Command.ServiceDown, Command.ServerShutdown })
            {
                await client.Send(command, 5003);
            }

            // The 3000 ms token cancels the wait if fewer than four events arrive, so the test
            // fails instead of hanging.
            Assert.Equal(new[] { "ServerStarted 127.0.0.1:5003", "ServiceUp a", "ServiceDown a", "ServerShutdown 127.0.0.1:5003" },
                client.Seen.GetConsumingEnumerable(new CancellationTokenSource(3000).Token).Take(4));

            client.Dispose();
            // After Dispose, a ServerUp from Server must raise no event within 500 ms.
            await client.Send(Command.ServerUp, 5003);
            Assert.False(client.Seen.TryTake(out _, 500));
        }
    }
}
