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
        public static readonly string WebRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src"));
        static readonly HttpClient client;

        static Api()
        {
            AppDomain.CurrentDomain.SetData(".appPath", WebRoot + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            Bootstrapper.Intit();
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.DependencyResolver = GlobalConfiguration.Configuration.DependencyResolver;
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            client = new HttpClient(new HttpServer(config));
        }

        public static NpgsqlConnection Db()
        {
            return new NpgsqlConnection(ConfigurationManager.ConnectionStrings["PayAnyBizDB"].ConnectionString);
        }

        public static void SignIn(string userName)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            if (userName != null)
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }

        public static HttpResponseMessage Send(HttpRequestMessage request, string userName = null)
        {
            SignIn(userName);
            return client.SendAsync(new HttpRequestMessage(request.Method, "http://localhost/" + request.RequestUri) { Content = request.Content }).Result;
        }

        public static JToken Get(string path, string userName = null)
        {
            var response = Send(new HttpRequestMessage(HttpMethod.Get, path), userName);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }

    // One biller/payor pair of customers A and B, with a third customer C that A has no dealings with.
    public static class Data
    {
        public static readonly string UserA = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public static readonly int UserAId, A, B, C, TxnAB, TxnBA, TxnBC;

        static Data()
        {
            using (var db = Api.Db())
            {
                Func<string, int> insert = sql => db.ExecuteScalar<int>(sql + " returning Id");
                A = insert("insert into Customers default values");
                B = insert("insert into Customers default values");
                C = insert("insert into Customers default values");
                UserAId = db.ExecuteScalar<int>("insert into UserProfile (UserName) values (@UserA) returning UserId", new { UserA });
                db.Execute("insert into Users (Id, CustomerId) values (@UserAId, @A)", new { UserAId, A });
                db.Execute("insert into CustomerRelations (CustomerId) values (@A), (@B)", new { A, B });
                const string txn = "insert into Transactions (BillerId, PayorId, UserId, TransactionStatusId) values (@biller, @payor, @UserAId, (select Id from TransactionStatuses where Description = @status)) returning Id";
                TxnAB = db.ExecuteScalar<int>(txn, new { biller = A, payor = B, UserAId, status = "Approved" });
                TxnBA = db.ExecuteScalar<int>(txn, new { biller = B, payor = A, UserAId, status = "Disputed" });
                TxnBC = db.ExecuteScalar<int>(txn, new { biller = B, payor = C, UserAId, status = "Approved" });
                foreach (var id in new[] { TxnAB, TxnBA, TxnBC })
                {
                    foreach (var table in new[] { "TransactionRelatedNumbers", "TransactionDisputeDetails", "TransactionComments", "PABTasks" })
                        db.Execute("insert into " + table + " (TransactionId) values (@id)", new { id });
                    db.Execute("insert into TransactionHistories (TransactionId, MofidiedOn) values (@id, now() - interval '1 day'), (@id, now())", new { id });
                    db.Execute("insert into TransactionAttachments (TransactionId, AttachmentType, Active, ViewableByOtherParty) values (@id, 1, true, false)", new { id });
                }
            }
        }
    }
}
