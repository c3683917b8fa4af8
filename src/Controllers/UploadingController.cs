/*
 * Keeps transaction attachments on disk under ~/documents with one TransactionAttachment record
 * per file. Post streams a multipart upload into the documents root, reads the txnId, txnType and
 * customerId form fields to pick the folder documents\txnId\txnType\customerId, moves each file
 * there and records it. Get(id) and Delete(id) rebuild that folder from the record and its
 * transaction, using the transaction user's CustomerId, so an uploaded file is found only if the
 * form's customerId matched it. Post(id, toPublic) changes only the ViewableByOtherParty flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using System.Xml.XPath;
using PAB.DataAccess;
using PAB.Model;
using PABHtml.Models;


namespace PABHtml.Controllers
{
    public class UploadingController : ApiController
    {

        readonly IPABRepository _repository;
        public UploadingController(IPABRepository repository)
        {
            _repository = repository;
            _repository.SetUserInfo(WebMatrix.WebData.WebSecurity.CurrentUserId);

        }
        [HttpGet]
        public string Ping()
        {
            return "pong";
        }
            
        

        public async Task<IEnumerable<FileDesc>> Post()
        {
            // Anything other than multipart content is refused with 415 Unsupported Media Type
            // before the disk is touched.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }



            var root = HttpContext.Current.Server.MapPath("~/documents");
            // The provider writes each file part straight into root under a generated name; the
            // loop below moves it to its final folder.
            var provider = new MultipartFormDataStreamProvider(root);

            try
            {
                // If there are form fields, aggregate them (FormData) into a friendlier format

                await Request.Content.ReadAsMultipartAsync(provider);

                var transactionId = "";
                var transactionType = "";
                var customerId = "";
                var fileDescription = "";

                // Only these four keys are read; when a key repeats its last value wins, and a
                // missing key leaves an empty string.
                foreach (var key in provider.FormData.AllKeys)
                {
                    foreach (var val in provider.FormData.GetValues(key))
                    {
                        if (key == "txnId")
                            transactionId = val;
                        if (key == "txnType")
                            transactionType = val;
                        if (key == "customerId")
                            customerId = val;
                        if (key == "fileDescription")
                            fileDescription = val;
                    }
                }


                var filesToResult = new List<FileDesc>();
                foreach (var file in provider.FileData)
                {
                    var fileInfo = new FileInfo(file.LocalFileName);

                    var pathToDirectory = string.Format("{0}\\{1}\\{2}\\{3}", root, transactionId, transactionType, customerId);
                    // The folder comes from client form values, so a value such as .. that
                    // resolves outside root makes the file be skipped and not recorded.
                    if (!IsInsideFolder(pathToDirectory, root))
                    {
                        continue;
                    }


                    // The header's file name arrives wrapped in quotes, which are stripped to give
                    // e.g. report.pdf; this original name is stored as FilePath.
                    var fileName = file.Headers.ContentDisposition.FileName.Replace("\"", string.Empty);
                    var fileExtension = Path.GetExtension(fileName);



                    System.IO.Directory.CreateDirectory(pathToDirectory);

                    try
                    {
                        // The file keeps the provider's generated name on disk, and a file already
                        // at that path is replaced.
                        pathToDirectory += string.Format("\\{0}", fileInfo.Name);
                        if (File.Exists(pathToDirectory))
                        {
                            File.Delete(pathToDirectory);
                        }
                        fileInfo.MoveTo(pathToDirectory);

                        // The int.Parse calls run after the move, so an empty or non-numeric txnId
                        // or txnType throws here and the catch deletes the moved file.
                        var newAttachment = new TransactionAttachment
                        {
                            Active = true,
                            AttachmentType = int.Parse(transactionType),
                            Description = fileDescription,
                            FilePath = fileName,
                            TransactionId = int.Parse(transactionId),
                            FileName = fileInfo.Name,
                            FileExtension = fileExtension
                        };
                        var success = _repository.AddTransactionAttachment(newAttachment);
                        if (success)
                        {
                            // Size is reported in whole kilobytes by integer division, e.g. 1500
                            // bytes gives 1.
                            filesToResult.Add(new FileDesc(fileName, pathToDirectory, fileInfo.Length / 1024, fileExtension, false, fileDescription));
                        }

                    }
                    catch (Exception)
                    {
                        // Any failure after the target path was set removes whatever is at that
                        // path, and the file is left out of the result.
                        File.Delete(pathToDirectory);
                    }

                }
                return filesToResult;

            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Both paths are made absolute and end in exactly one separator before the prefix test, so
        /// C:\site\documents2\x is not taken as inside C:\site\documents; the match ignores case
        /// and the base folder itself counts as inside.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Answers 404 when the record or the file is missing; otherwise streams the file as an
        /// attachment named after FilePath, the name it was uploaded with.
        /// </summary>
        public HttpResponseMessage Get(int id)
        {
            var file = _repository.getAttachmentById(id).FirstOrDefault();

            if (file == null)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            var txn = _repository.getTransactionById(file.TransactionId.Value).FirstOrDefault();
            string pathToDirectory = String.Format("~/documents/{0}/{1}/{2}", txn.Id, file.AttachmentType, txn.User.CustomerId);
            string root = HttpContext.Current.Server.MapPath(pathToDirectory);

            if (!System.IO.File.Exists(String.Format("{0}/{1}", root, file.FileName)))
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            var result = new HttpResponseMessage(HttpStatusCode.OK);
            var stream = new FileStream(String.Format("{0}/{1}", root, file.FileName), FileMode.Open);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment");
            result.Content.Headers.ContentDisposition.FileName = file.FilePath;

            return result;

        }
        // POST api/Uploading/5?toPublic=true
        public FileResult Post(int id, bool toPublic)
        {
            var result = new FileResult();

            var file = _repository.getAttachmentById(id).FirstOrDefault();
            if (file == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // Only the visibility flag changes; the file stays where it is, and a new, unfilled
            // FileResult is returned.
            file.ViewableByOtherParty = toPublic;
            _repository.UpdateTransactionAttachment(file);

            return result;

        }

        // DELETE api/Uploading/5
        public FileResult Delete(int id)
        {
            // The record is removed even when the file is already gone from disk; a missing record
            // answers 404.
            var result = new FileResult();

            var root = HttpContext.Current.Server.MapPath("~/documents");


            var fileAttachment = _repository.getAttachmentById(id).FirstOrDefault();
            if (fileAttachment == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            var transaction = _repository.getTransactionById(fileAttachment.TransactionId.Value).FirstOrDefault();

            var fullPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", root, transaction.Id, fileAttachment.AttachmentType, transaction.User.CustomerId, fileAttachment.FileName);
            if (System.IO.File.Exists(fullPath))
            {
                System.IO.File.Delete(fullPath);
                
            }
            _repository.RemoveTransactionAttachment(id);

            return result;

        }
    }
}
