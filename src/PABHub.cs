/*
 * SignalR hub that relays transaction events to every connected client. The constructor receives
 * the repository and, only when an HTTP context exists, tags it with the signed-in user's id from
 * WebSecurity. LockTxn and ChangeStatusTxn broadcast the id and value unchanged to all clients,
 * the caller included, who react through the named client methods.
 */
using System.Collections.Generic;
using System.Web;
using PABHtml.Classes;
using Microsoft.AspNet.SignalR;
using PAB.Model;
using WebMatrix.WebData;
using PAB.DataAccess;


namespace PABHtml
{
    public class PABHub : Hub
    {

        private static List<User> ConnectedUsers = new List<User>();
        private static List<ChatMessage> CurrentMessage = new List<ChatMessage>();

        private readonly IPABRepository _repository;

        public PABHub(IPABRepository repository)
        {
            _repository = repository;
            // Outside an HTTP request HttpContext.Current is null, so the user id is not passed to
            // the repository.
            if (HttpContext.Current != null)
            {
                _repository.SetUserInfo(WebSecurity.CurrentUserId);
            }
        }

        public void Connect()
        {

        }

        public void SendPrivateMessage(string toUserId, string message)
        {
        }

        public void GreetAll()
        {
            Clients.All.acceptGreet("Connection ID: " + Context.ConnectionId);
        }

        public void LockTxn(int id, bool value)
        {
            Clients.All.lockedTxn(id, value);
        }

        public void ChangeStatusTxn(int id, int value)
        {
            Clients.All.hubChangeStatus(id, value);
        }

    }
}
