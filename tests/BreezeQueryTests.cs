/*
 * xUnit tests of the Breeze endpoints, run through Api against Data's seeded rows. They check that
 * reads are scoped to UserA's customer A, that lookups and counters match the seeded transactions,
 * that anonymous callers get empty lists, nulls or -1, and that the restricted action and the MVC
 * home route behave as expected.
 */
using System.Linq;
using System.Security.Authentication;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;
using PABHtml.Controllers;
using PABHtml.Infrastructure.AuthAttributes;
using Xunit;

namespace PABHtml.Tests
{
    public class BreezeQueryTests
    {
        [Fact]
        public void PingAnswersPong()
        {
            // The cast reads a JSON string, so the action must return the plain string pong.
            Assert.Equal("pong", (string)Api.Get("breeze/Breeze/Ping"));
        }

        [Fact]
        public void CurrentUserIsTheSignedInUserOrNobody()
        {
            // The controller reports WebSecurity's view of the request: UserA's UserProfile id,
            // its name and its signed-in state.
            var user = Api.Get("breeze/Breeze/CurrentUser", Data.UserA);
            Assert.Equal(Data.UserAId, (int)user["CurrentUserId"]);
            Assert.Equal(Data.UserA, (string)user["CurrentUserName"]);
            Assert.True((bool)user["IsAuthenticated"]);

            var nobody = Api.Get("breeze/Breeze/CurrentUser");
            // Without a user, WebSecurity.CurrentUserId gives -1.
            Assert.Equal(-1, (int)nobody["CurrentUserId"]);
            Assert.False((bool)nobody["IsAuthenticated"]);
        }

        [Fact]
        public void LookupsHoldTheListsAndTheCurrentCustomer()
        {
            var lookups = Api.Get("breeze/Breeze/Lookups", Data.UserA);
            // Current is A because UserA's Users row points at A; Customers is not scoped, so C
            // appears even though A has no dealings with it.
            Assert.Equal(Data.A, (int)lookups["Current"]["Id"]);
            Assert.Contains(Data.C, lookups["Customers"].Select(c => (int)c["Id"]));
            // The order is Id order, so the status rows must already exist in this order; Data
            // adds none.
            Assert.Equal(new[] { "Pending", "Approved", "Disputed", "Verified" }, lookups["TransactionStatuses"].Select(s => (string)s["Description"]));
            Assert.Equal(Data.UserA, (string)lookups["CurrentLoggedUser"]["CurrentUserName"]);

            // An anonymous caller leaves the customer at -1, and Current serializes as JSON null.
            Assert.Equal(JTokenType.Null, Api.Get("breeze/Breeze/Lookups")["Current"].Type);
        }

        [Fact]
        public void TransactionsAreTheCustomersOnly()
        {
            var ids = Api.Get("breeze/Breeze/Transactions", Data.UserA).Select(t => (int)t["Id"]);
            // The exact order matters: rows come back by Id, and TxnAB was inserted before TxnBA;
            // TxnBC, between B and C, is left out.
            Assert.Equal(new[] { Data.TxnAB, Data.TxnBA }, ids);
            // An anonymous call filters on customer -1 and gets an empty list.
            Assert.Empty(Api.Get("breeze/Breeze/Transactions"));
        }

        [Theory]
        [InlineData("TransactionRelatedNumbers", 1)]
        [InlineData("TransactionDisputeDetails", 1)]
        [InlineData("TransactionComments", 1)]
        [InlineData("Tasks", 1)]
        [InlineData("Attachment", 1)]
        [InlineData("TransactionHistory", 2)]
        public void TransactionDetailsAreRowsOfTheCustomersTransactions(string action, int perTransaction)
        {
            var rows = Api.Get("breeze/Breeze/" + action, Data.UserA);
            // Two transactions times the rows per transaction, e.g. TransactionHistory gives 2 × 2
            // = 4.
            Assert.Equal(2 * perTransaction, rows.Count());
            Assert.All(rows, r => Assert.Contains((int)r["TransactionId"], new[] { Data.TxnAB, Data.TxnBA }));
        }

        [Fact]
        public void TransactionHistoryIsNewestFirst()
        {
            // The repository returns rows by Id, which puts each transaction's older history
            // first, so the descending order must come from the action or its query.
            var dates = Api.Get("breeze/Breeze/TransactionHistory", Data.UserA).Select(h => (System.DateTime)h["MofidiedOn"]).ToList();
            Assert.Equal(dates.OrderByDescending(d => d), dates);
        }

        [Fact]
        public void UsersAndRelationsAreTheCustomersAndPartiesAreAllCustomers()
        {
            // Users holds only UserA, and CustomerRelation only A's row, not B's; Billers and
            // Payors are both unscoped customer lists, so C is in each.
            Assert.Equal(new[] { Data.UserAId }, Api.Get("breeze/Breeze/Users", Data.UserA).Select(u => (int)u["Id"]));
            Assert.Equal(new[] { Data.A }, Api.Get("breeze/Breeze/CustomerRelation", Data.UserA).Select(r => (int)r["CustomerId"]));
            Assert.Contains(Data.C, Api.Get("breeze/Breeze/Billers", Data.UserA).Select(c => (int)c["Id"]));
            Assert.Contains(Data.C, Api.Get("breeze/Breeze/Payors", Data.UserA).Select(c => (int)c["Id"]));
        }

        [Fact]
        public void TransactionCountersCountTheCustomersTransactionsByStatus()
        {
            var counts = Api.Get("breeze/Breeze/TransactionCounters", Data.UserA);
            // From Data, A bills TxnAB (Approved) and pays TxnBA (Disputed), so each All count is
            // 1, the matching status count is 1, and the rest are 0.
            Assert.Equal(1, (int)counts["BillerAll"]);
            Assert.Equal(1, (int)counts["BillerApproved"]);
            Assert.Equal(0, (int)counts["BillerDisputed"]);
            Assert.Equal(1, (int)counts["PayorAll"]);
            Assert.Equal(1, (int)counts["PayorDisputed"]);
            Assert.Equal(0, (int)counts["PayorPending"]);
        }

        [Fact]
        public void RestrictedTestActionIsRefused()
        {
            var refusal = Api.Get("breeze/Breeze/Test", Data.UserA);
            // The refusal text arrives in ExceptionMessage because Api turns on full error
            // details.
            Assert.Equal("You do not have the necessary permission to perform this action", (string)refusal["ExceptionMessage"]);

            // The lowest permission lets a signed-in user through, and no one else.
            Api.SignIn(Data.UserA);
            // Called directly with a null context: with a signed-in user and p1, it must not
            // throw.
            new RestrictAccessAttribute(Permissions.p1).OnActionExecuting(null);
            Api.SignIn(null);
            // With no user set, the same check throws AuthenticationException.
            Assert.Throws<AuthenticationException>(() => new RestrictAccessAttribute(Permissions.p1).OnActionExecuting(null));
        }

        [Fact]
        public void HomeIndexShowsTheRequestUrl()
        {
            // A request for the empty path matches the Default route's defaults, Home and Index.
            Api.SignIn(null);
            var context = new HttpContextWrapper(HttpContext.Current);
            var route = RouteTable.Routes.GetRouteData(context);
            Assert.Equal("Home", route.Values["controller"]);
            Assert.Equal("Index", route.Values["action"]);

            var home = new HomeController();
            // Index reads the request through this context, which wraps the test's HttpContext.
            home.ControllerContext = new ControllerContext(context, route, home);
            Assert.IsType<ViewResult>(home.Index());
            // Index must put the request's Url into ViewBag.MyURL.
            Assert.Equal(context.Request.Url, home.ViewBag.MyURL);
        }
    }
}
