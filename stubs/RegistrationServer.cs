// Stand-in for the registration server, which can't be had here.
#:project ../src/Evvovik.Discovery.csproj
#:property PublishAot=false
#:property Nullable=disable
using System.Net;
using Evvovik.Discovery.Client.Open;
using Evvovik.Discovery.DTO;
using Microsoft.Extensions.Logging.Abstractions;

var id = Guid.NewGuid();
using var member = new DiscoveryMember(new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1])), NullLogger.Instance);
Task Send(Command command, string serviceName = null) =>
    member.Broadcast(new DiscoveryPayload { Command = command, Sender = id, Port = int.Parse(args[2]), ServiceName = serviceName });
member.HandleRequest += (sender, e) =>
{
    if (ReferenceEquals(e.Command, Command.DiscoverServer))
    {
        Send(Command.Acknowledge).Wait();
    }
};

await Send(Command.ServerUp);
while (Console.ReadLine() is { } line)
{
    if (line.Split(' ', 2) is [var verb and ("up" or "down"), var name])
    {
        await Send(verb == "up" ? Command.ServiceUp : Command.ServiceDown, name);
    }
}

await Send(Command.ServerShutdown);
