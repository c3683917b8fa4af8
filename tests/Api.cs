/*
 * Runs the application's Web API wiring in memory and seeds the database the tests read. Api's
 * static constructor sets Mono hosting data, calls Bootstrapper.Init, and builds one HttpServer
 * from WebApiConfig's routes and the global resolver. Send replaces HttpContext.Current, signed in
 * or not, before each request. Data's static constructor inserts three customers, one user of
 * customer A under a fresh random name, three transactions, and detail rows for each transaction.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using Dapper;
using Newtonsoft.Json.Linq;
using Npgsql;
using PABHtml.App_Start;
using Xunit;

// The tests share HttpContext.Current and the database's rows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PABHtml.Tests
{
    // The program's Web API wiring (WebApiConfig, Bootstrapper's resolver) served in memory, with the
    // request's HttpContext signed in as a given user.
    public static class Api
    {
        /// <summary>
        /// Four directories above the test assembly's base directory, then into src.
        /// </summary>
        public static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src"));
        /// <summary>
        /// One client over an in-memory HttpServer, built once for all tests, so requests never go
        /// over the network.
        /// </summary>
        static readonly HttpClient client;

        static Api()
        {
            // As the server does: src/ is a hosted app, so Mono reads src/Web.config while a request runs.
            AppDomain.CurrentDomain.SetData(".appPath", WebRoot + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            // Init must run first: it sets the global resolver that is copied below, initializes
            // WebSecurity, and maps the MVC route that HomeIndexShowsTheRequestUrl reads.
            Bootstrapper.Init();
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // This separate configuration would otherwise use default activation, which cannot
            // create controllers that need an IPABRepository.
            config.DependencyResolver = GlobalConfiguration.Configuration.DependencyResolver;
            // Error responses then carry ExceptionMessage in the body, which
            // RestrictedTestActionIsRefused reads.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        public static NpgsqlConnection Db()
        {
            // Returns a new connection that is not opened; Dapper opens a closed connection for
            // each call and closes it again.
            return new NpgsqlConnection(ConfigurationManager.ConnectionStrings["PayAnyBizDB"].ConnectionString);
        }

        public static void SignIn(string userName)
        {
            // A fresh context on each call, so no user carries over from an earlier request; with
            // userName null no principal is set, and WebSecurity counts the request as not signed
            // in.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            if (userName != null)
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }

        public static HttpResponseMessage Send(HttpRequestMessage request, string userName = null)
        {
            SignIn(userName);
            // Blocks until the response arrives.
            return client.SendAsync(request).Result;
        }

        public static JToken Get(string path, string userName = null)
        {
            var response = Send(new HttpRequestMessage(HttpMethod.Get, path), userName);
            // Parses whatever body comes back, error bodies included, without checking the status
            // code.
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }

    // One biller/payor pair of customers A and B, with a third customer C that A has no dealings with.
    public static class Data
    {
        /// <summary>
        /// Eight hex digits of a new Guid keep each run's user name distinct in a database that
        /// earlier runs have filled.
        /// </summary>
        public static readonly string UserA = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public static readonly int UserAId, A, B, C, TxnAB, TxnBA, TxnBC;

        static Data()
        {
            using (var db = Api.Db())
            {
                // Appends returning Id so each insert yields the new row's key.
                Func<string, object, int> insert = (sql, param) => db.ExecuteScalar<int>(sql + " returning Id", param);
                A = insert("insert into Customers (Name) values (@name)", new { name = "Alpha" });
                B = insert("insert into Customers (Name) values (@name)", new { name = "Beta" });
                C = insert("insert into Customers (Name) values (@name)", new { name = "Gamma" });
                // The membership row comes first to get its UserId, and the Users row reuses it as
                // Id, so WebSecurity's id for UserA finds this user and customer A.
                UserAId = db.ExecuteScalar<int>("insert into UserProfile (UserName) values (@UserA) returning UserId", new { UserA });
                // The email is built in SQL from the user name.
                db.Execute("insert into Users (Id, CustomerId, Email) values (@UserAId, @A, @UserA || '@alpha.test')", new { UserAId, A, UserA });
                // One relation row each for A and B, so A's scoped read returns exactly one.
                db.Execute("insert into CustomerRelations (CustomerId) values (@A), (@B)", new { A, B });
                var lookups = new
                {
                    type = insert("insert into TransactionTypes (Description) values ('Invoice')", null),
                    area = insert("insert into BizAreas (Description) values ('Freight')", null),
                    reason = insert("insert into DisputeReasons (Description) values ('Wrong amount')", null),
                    category = insert("insert into DisputeCategories (Description) values ('Billing')", null),
                    UserAId
                };
                // Status ids are looked up by Description, so TransactionStatuses must already
                // hold Approved and Disputed; a missing one leaves TransactionStatusId null.
                const string txn = "insert into Transactions (BillerId, PayorId, UserId, TransactionTypeId, BizAreaId, TransactionStatusId) values (@biller, @payor, @UserAId, @type, @area, (select Id from TransactionStatuses where Description = @status)) returning Id";
                // A bills B (Approved), B bills A (Disputed), B bills C (Approved): A is a party
                // to the first two only.
                TxnAB = db.ExecuteScalar<int>(txn, new { biller = A, payor = B, lookups.UserAId, lookups.type, lookups.area, status = "Approved" });
                TxnBA = db.ExecuteScalar<int>(txn, new { biller = B, payor = A, lookups.UserAId, lookups.type, lookups.area, status = "Disputed" });
                TxnBC = db.ExecuteScalar<int>(txn, new { biller = B, payor = C, lookups.UserAId, lookups.type, lookups.area, status = "Approved" });
                // Each transaction gets one related number, comment, task, dispute detail and
                // attachment, plus two history rows a day apart, so A sees 2 of each kind and 4
                // histories.
                foreach (var id in new[] { TxnAB, TxnBA, TxnBC })
                {
                    foreach (var table in new[] { "TransactionRelatedNumbers", "TransactionComments", "PABTasks" })
                        db.Execute("insert into " + table + " (TransactionId) values (@id)", new { id });
                    db.Execute("insert into TransactionDisputeDetails (TransactionId, DisputeReasonId, DisputeCategoryId) values (@id, @reason, @category)", new { id, lookups.reason, lookups.category });
                    db.Execute("insert into TransactionHistories (TransactionId, MofidiedOn) values (@id, now() - interval '1 day'), (@id, now())", new { id });
                    db.Execute("insert into TransactionAttachments (TransactionId, AttachmentType, FileName, FilePath, Active, ViewableByOtherParty) values (@id, 1, 'stored.bin', 'notice.pdf', true, false)", new { id });
                }
            }
        }
    }
}
