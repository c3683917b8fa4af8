/*
 * Builds a PABHub with a fake set of clients and a fixed connection id, then calls three hub
 * methods. It checks that each method broadcast the expected client method name and arguments to
 * all clients, in call order.
 */
using System.Collections.Generic;
using System.Dynamic;
using Microsoft.AspNet.SignalR;
using PAB.DataAccess;
using Xunit;

namespace PABHtml.Tests
{
    public class PABHubTests
    {
        // What all clients receive: each call's method name and arguments.
        class AllClients : DynamicObject
        {
            public readonly List<object[]> Calls = new List<object[]>();

            /// <summary>
            /// Any dynamic method call on the fake is accepted and recorded as its name followed by
            /// its arguments. GreetAll's call, for example, becomes { "acceptGreet", "Connection
            /// ID: c1" }.
            /// </summary>
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                var call = new List<object> { binder.Name };
                call.AddRange(args);
                Calls.Add(call.ToArray());
                result = null;
                return true;
            }
        }

        [Fact]
        public void BroadcastsReachAllClients()
        {
            var all = new AllClients();
            var hub = new PABHub(new PABRepository())
            {
                Clients = new HubConnectionContext { All = all },
                Context = new HubCallerContext { ConnectionId = "c1" }
            };

            hub.GreetAll();
            hub.LockTxn(7, true);
            hub.ChangeStatusTxn(7, 3);

            Assert.Equal(new[]
            {
                new object[] { "acceptGreet", "Connection ID: c1" },
                new object[] { "lockedTxn", 7, true },
                new object[] { "hubChangeStatus", 7, 3 }
            }, all.Calls);
        }
    }
}
