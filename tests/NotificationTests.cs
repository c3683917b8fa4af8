/*
 * Drives the notification endpoint and reads the mail it writes to the SMTP pickup directory named
 * in configuration. Notify snapshots that directory, posts the request, and returns the reply
 * together with the text of the one new file, so each call must produce exactly one message. The
 * tests seed a stored file in the transaction's documents folder and check the mail's recipient,
 * content and attachment name. They also check that a missing file still lets the notice go out,
 * and that an attachment path with parent-directory steps is copied inside the folder.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Http;
using System.Text;
using Dapper;
using Xunit;

namespace PABHtml.Tests
{
    public class NotificationTests
    {
        static readonly string Pickup = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).SpecifiedPickupDirectory.PickupDirectoryLocation;
        /// <summary>
        /// Folder for transaction TxnBA, type 1, customer A, where the tests place and remove
        /// files.
        /// </summary>
        static readonly string Documents = Path.Combine(Api.WebRoot, "documents", Data.TxnBA.ToString(), "1", Data.A.ToString());

        // Asks for the notice on a transaction of A's, for A's user; returns the answer and the message written.
        static string[] Notify(int transactionId)
        {
            var before = Directory.GetFiles(Pickup);
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Notification")
            {
                Content = new StringContent("{\"emailTemplate\":2,\"TransactionId\":" + transactionId + ",\"NotifyPayorId\":" + Data.A + "}", Encoding.UTF8, "application/json")
            };
            var answer = Api.Send(request).Content.ReadAsStringAsync().Result;
            // Except(before).Single() picks the one file that appeared during the call and fails
            // if none or several did.
            return new[] { answer, File.ReadAllText(Directory.GetFiles(Pickup).Except(before).Single()) };
        }

        [Fact]
        public void DisputedTransactionNoticeGoesToThePayorsUserWithTheStoredAttachment()
        {
            Directory.CreateDirectory(Documents);
            File.WriteAllText(Path.Combine(Documents, "stored.bin"), "attached");

            var sent = Notify(Data.TxnBA);
            Assert.Equal("\"ok\"", sent[0]);
            Assert.Contains("To: " + Data.UserA + "@alpha.test", sent[1]);
            foreach (var text in new[] { "Disputed", "Beta", "Alpha", "Freight", "Invoice", "Wrong amount", "Billing", "notice.pdf" })
                Assert.Contains(text, sent[1]);
        }

        [Fact]
        public void MissingAttachmentFileStillSendsTheNotice()
        {
            // Both names are removed, so no file for the attachment is on disk when the notice is
            // built.
            foreach (var name in new[] { "stored.bin", "notice.pdf" })
                File.Delete(Path.Combine(Documents, name));

            var sent = Notify(Data.TxnBA);
            Assert.Equal("\"ok\"", sent[0]);
            Assert.Contains("Wrong amount", sent[1]);
            Assert.DoesNotContain("notice.pdf", sent[1]);
        }

        [Fact]
        public void AttachmentCopyStaysInTheTransactionsFolder()
        {
            var documents = Path.Combine(Api.WebRoot, "documents", Data.TxnAB.ToString(), "1", Data.A.ToString());
            Directory.CreateDirectory(documents);
            File.WriteAllText(Path.Combine(documents, "stored.bin"), "attached");
            using (var db = Api.Db())
                db.Execute("update TransactionAttachments set FilePath = '../../up.pdf' where TransactionId = @TxnAB", new { Data.TxnAB });

            Assert.Contains("up.pdf", Notify(Data.TxnAB)[1]);
            Assert.True(File.Exists(Path.Combine(documents, "up.pdf")));
            Assert.False(File.Exists(Path.Combine(documents, "../../up.pdf")));
        }
    }
}
