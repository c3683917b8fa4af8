// Stand-in for SignalR's server Hub, which no registry here serves: whoever runs the hub sets
// Clients (All: the connected clients, called dynamically) and Context (the caller's connection).
namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubConnectionContext Clients { get; set; }
        public HubCallerContext Context { get; set; }
    }

    public class HubConnectionContext
    {
        public dynamic All { get; set; }
    }

    public class HubCallerContext
    {
        public string ConnectionId { get; set; }
    }
}
