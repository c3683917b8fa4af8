/*
 * Exercises the Breeze save and metadata endpoints over HTTP. Save wraps anonymous entities in a
 * JSON bundle under an "entities" key, tags each with a type name and entity state built by
 * Aspect, and posts the bundle as Data.UserA. The tests then read the database directly through
 * Dapper to see what the server wrote. One test checks that an added, a modified and a deleted row
 * are all applied and that the temporary key is mapped to a real one. Another checks that a bundle
 * with a bad entity leaves the comment count unchanged, and the last inspects the metadata's
 * description of Transaction.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Dapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PABHtml.Tests
{
    public class BreezeSaveTests
    {
        static HttpResponseMessage Save(params object[] entities)
        {
            // Each anonymous object becomes one element of the entities array, with its property
            // names kept as written.
            var bundle = new JObject(new JProperty("entities", JArray.FromObject(entities)));
            var request = new HttpRequestMessage(HttpMethod.Post, "breeze/Breeze/SaveChanges") { Content = new StringContent(bundle.ToString(), Encoding.UTF8, "application/json") };
            return Api.Send(request, Data.UserA);
        }

        static object Aspect(string type, string state)
        {
            // The type gets the suffix ":#PAB.Model", so Aspect("PABTask", "Deleted") yields
            // entityTypeName "PABTask:#PAB.Model".
            return new { entityTypeName = type + ":#PAB.Model", entityState = state };
        }

        [Fact]
        public void SaveAddsModifiesAndDeletesRowsInOneTransaction()
        {
            using (var db = Api.Db())
            {
                // The modified and deleted rows must already exist. An existing attachment of
                // TxnBC is looked up, and a task is inserted here so its Id can be deleted within
                // the same bundle.
                var attachmentId = db.ExecuteScalar<int>("select Id from TransactionAttachments where TransactionId = @TxnBC", new { Data.TxnBC });
                var taskId = db.ExecuteScalar<int>("insert into PABTasks (TransactionId) values (@TxnBC) returning Id", new { Data.TxnBC });

                // The comment carries the negative Id -1 as a temporary key, which the server
                // reports back in KeyMappings with the real Id.
                var response = Save(
                    new { Id = -1, TransactionId = Data.TxnBC, entityAspect = Aspect("TransactionComment", "Added") },
                    new { Id = attachmentId, TransactionId = Data.TxnBC, AttachmentType = 1, Description = "changed", Active = true, entityAspect = Aspect("TransactionAttachment", "Modified") },
                    new { Id = taskId, TransactionId = Data.TxnBC, entityAspect = Aspect("PABTask", "Deleted") });

                // Single fails unless exactly one key mapping comes back, so only the added entity
                // may receive a new key.
                var mapping = JObject.Parse(response.Content.ReadAsStringAsync().Result)["KeyMappings"].Single();
                Assert.Equal("PAB.Model.TransactionComment", (string)mapping["EntityTypeName"]);
                Assert.Equal(-1, (int)mapping["TempValue"]);
                Assert.Equal(Data.TxnBC, db.ExecuteScalar<int>("select TransactionId from TransactionComments where Id = @id", new { id = (int)mapping["RealValue"] }));
                Assert.Equal("changed", db.ExecuteScalar<string>("select Description from TransactionAttachments where Id = @attachmentId", new { attachmentId }));
                Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from PABTasks where Id = @taskId", new { taskId }));
            }
        }

        [Fact]
        public void FailingBundleSavesNothing()
        {
            using (var db = Api.Db())
            {
                const string count = "select count(*) from TransactionComments where TransactionId = @TxnBC";
                var comments = db.ExecuteScalar<int>(count, new { Data.TxnBC });

                // The second comment refers to TransactionId -5. The whole call must answer 500
                // even though the first comment alone is well formed.
                Assert.Equal(HttpStatusCode.InternalServerError, Save(
                    new { Id = -1, TransactionId = Data.TxnBC, entityAspect = Aspect("TransactionComment", "Added") },
                    new { Id = -2, TransactionId = -5, entityAspect = Aspect("TransactionComment", "Added") }).StatusCode);
                // An entity type name the model does not know must also end in a server error.
                Assert.Equal(HttpStatusCode.InternalServerError, Save(new { Id = -1, entityAspect = Aspect("Nothing", "Added") }).StatusCode);
                // An unchanged count shows that the well-formed first comment of the failing
                // bundle was not kept either.
                Assert.Equal(comments, db.ExecuteScalar<int>(count, new { Data.TxnBC }));
            }
        }

        [Fact]
        public void MetadataDescribesTheEntityTypes()
        {
            var metadata = JObject.Parse((string)Api.Get("breeze/Breeze/Metadata"));
            var transaction = metadata["structuralTypes"].Single(t => (string)t["shortName"] == "Transaction");
            Assert.Equal("PAB.Model", (string)transaction["namespace"]);
            // Single also asserts that Id is the only key property of Transaction.
            var id = transaction["dataProperties"].Single(p => (bool)p["isPartOfKey"]);
            Assert.Equal("Id", (string)id["name"]);
            var biller = transaction["dataProperties"].Single(p => (string)p["name"] == "BillerId");
            Assert.Equal("Int32", (string)biller["dataType"]);
            Assert.True((bool)biller["isNullable"]);
            var billerNavigation = transaction["navigationProperties"].Single(p => (string)p["name"] == "Biller");
            Assert.Equal("Customer:#PAB.Model", (string)billerNavigation["entityTypeName"]);
            Assert.Equal("BillerId", (string)billerNavigation["foreignKeyNames"][0]);
            Assert.Contains(metadata["structuralTypes"], t => (string)t["shortName"] == "TransactionHistory");
        }
    }
}
