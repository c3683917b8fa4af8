/*
 * Tests the upload controller end to end. Upload posts a multipart form with transaction, type,
 * customer and description fields plus two files, and returns the parsed JSON list. Stored reads
 * the newest attachment row for a file path, and StoredFile builds where that row's file should
 * sit under the documents folder. Together these let the tests check the bytes on disk, the
 * download response, the public flag toggle and deletion. The last test covers a non-multipart
 * post and an unknown id.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Dapper;
using Newtonsoft.Json.Linq;
using PAB.Model;
using Xunit;

namespace PABHtml.Tests
{
    public class UploadingTests
    {
        /// <summary>
        /// Exact content of the uploaded b.pdf, compared byte for byte after storage and after
        /// download.
        /// </summary>
        static readonly byte[] Pdf = { 37, 80, 68, 70, 0, 1, 2 };

        // Uploads a.txt and b.pdf to the transaction that B bills C for (its user belongs to A).
        static JArray Upload()
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(Data.TxnBC.ToString()), "txnId");
            form.Add(new StringContent("1"), "txnType");
            form.Add(new StringContent(Data.A.ToString()), "customerId");
            form.Add(new StringContent("papers"), "fileDescription");
            form.Add(new StringContent("text"), "files", "a.txt");
            form.Add(new ByteArrayContent(Pdf), "files", "b.pdf");
            return JArray.Parse(Api.Send(new HttpRequestMessage(HttpMethod.Post, "api/Uploading") { Content = form }).Content.ReadAsStringAsync().Result);
        }

        static TransactionAttachment Stored(string fileName)
        {
            using (var db = Api.Db())
            {
                // Several tests upload b.pdf, so ordering by Id descending picks the latest row;
                // SingleOrDefault yields null when no row is left.
                return db.Query<TransactionAttachment>("select * from TransactionAttachments where FilePath = @fileName order by Id desc limit 1", new { fileName }).SingleOrDefault();
            }
        }

        static string StoredFile(TransactionAttachment attachment)
        {
            // The path uses the row's FileName rather than the uploaded name, under transaction
            // TxnBC, type 1 and customer A, matching the form fields sent by Upload.
            return Path.Combine(Api.WebRoot, "documents", Data.TxnBC.ToString(), "1", Data.A.ToString(), attachment.FileName);
        }

        [Fact]
        public void UploadStoresEachFileAndRow()
        {
            var files = Upload();
            Assert.Equal(new[] { "a.txt", "b.pdf" }, files.Select(f => (string)f["name"]));
            Assert.All(files, f => Assert.Equal("papers", (string)f["description"]));

            var pdf = Stored("b.pdf");
            Assert.Equal(Data.TxnBC, pdf.TransactionId);
            Assert.Equal(".pdf", pdf.FileExtension);
            Assert.Equal(Pdf, File.ReadAllBytes(StoredFile(pdf)));
        }

        [Fact]
        public void DownloadReturnsTheStoredBytesUnderTheOriginalName()
        {
            Upload();
            var response = Api.Send(new HttpRequestMessage(HttpMethod.Get, "api/Uploading/" + Stored("b.pdf").Id));
            Assert.Equal("b.pdf", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(Pdf, response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void ToPublicShowsAndHidesTheAttachment()
        {
            Upload();
            var id = Stored("b.pdf").Id;
            // The public flag travels in the query string of a POST with no body.
            Api.Send(new HttpRequestMessage(HttpMethod.Post, "api/Uploading/" + id + "?toPublic=true"));
            Assert.True(Stored("b.pdf").ViewableByOtherParty);
            Api.Send(new HttpRequestMessage(HttpMethod.Post, "api/Uploading/" + id + "?toPublic=false"));
            Assert.False(Stored("b.pdf").ViewableByOtherParty);
        }

        [Fact]
        public void DeleteRemovesTheFileAndTheRow()
        {
            Upload();
            var pdf = Stored("b.pdf");
            Api.Send(new HttpRequestMessage(HttpMethod.Delete, "api/Uploading/" + pdf.Id));
            Assert.False(File.Exists(StoredFile(pdf)));
            // After deletion the latest b.pdf row, if any, must be a different one; the ?. keeps
            // the check working when no row remains.
            Assert.NotEqual(pdf.Id, Stored("b.pdf")?.Id);
        }

        [Fact]
        public void NonMultipartPostAndUnknownIdAreRefused()
        {
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, Api.Send(new HttpRequestMessage(HttpMethod.Post, "api/Uploading") { Content = new StringContent("x") }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Api.Send(new HttpRequestMessage(HttpMethod.Get, "api/Uploading/-1")).StatusCode);
        }
    }
}
