/*
 * Console tool that takes a broadcast IP and port as its first two arguments, prints the machine's
 * local addresses, and prints each server and service event as it arrives. On each line read from
 * the console it queries for servers and prints them. End of input ends the loop, and the client
 * and logger factory are then disposed.
 */
#:project ../src/Evvovik.Discovery.csproj
#:package Microsoft.Extensions.Logging.Console@10.0.0
#:property PublishAot=false
using System.Net;
using Evvovik.Discovery;
using Microsoft.Extensions.Logging;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
using var client = new DiscoveryClient(new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1])), loggerFactory.CreateLogger<DiscoveryClient>());
Console.WriteLine(string.Join(", ", client.LocalAddresses));
client.ServerStarted += (sender, e) => Console.WriteLine($"ServerStarted {e.EndPoint}");
client.ServerShutdown += (sender, e) => Console.WriteLine($"ServerShutdown {e.EndPoint}");
client.ServiceUp += (sender, e) => Console.WriteLine($"ServiceUp {e.EndPoint} {e.ServiceName}");
client.ServiceDown += (sender, e) => Console.WriteLine($"ServiceDown {e.EndPoint} {e.ServiceName}");

while (Console.ReadLine() != null)
{
    var servers = await client.GetServers();
    Console.WriteLine(servers.Count == 0 ? "No server answered" : string.Join(", ", servers));
}
