/*
 * Sends one notification email built from a posted Email model. For the single-email template Post
 * loads the transaction by id and then each related record it needs (status, biller, payor,
 * business area, type, attachment, dispute details) onto that model; the two batch templates add
 * nothing. The recipient is the first user UsersToNotify returns for NotifyPayorId, with that
 * user's customer loaded, and EmailUtil.SendEmail's outcome becomes "ok" or "error".
 * loadAttachment finds the stored file under the documents/{transaction}/{attachment
 * type}/{customer} folders that UploadingController writes.
 */
using System.Linq;
using System.Web;
using System.Web.Http;
using PAB.DataAccess;
using PABHtml.Infrastructure;
using PABHtml.Models;
using WebMatrix.WebData;
using System.IO;
using PAB.Model;


namespace PABHtml.Controllers
{
    public class NotificationController : ApiController
    {

        readonly IPABRepository _repository;

        public NotificationController(IPABRepository repository)
        {
            _repository = repository;
            _repository.SetUserInfo(WebSecurity.CurrentUserId);

        }

        public string Post(Email value)
        {
          

            switch (value.emailTemplate)
            {
                case Email.EEmailTemplate.singleEmail:
                    value.EmailTransaction = _repository.getTransactionById(value.TransactionId).FirstOrDefault();
                    // Each .Value here needs the foreign key to be set; a null id throws
                    // InvalidOperationException.
                    value.EmailTransaction.TransactionStatus = _repository.getTransactionStatusById(value.EmailTransaction.TransactionStatusId.Value).FirstOrDefault();
                    value.EmailTransaction.Biller = _repository.getCustomerById(value.EmailTransaction.BillerId.Value);
                    value.EmailTransaction.Payor = _repository.getCustomerById(value.EmailTransaction.PayorId.Value);
                    value.EmailTransaction.BizArea = _repository.getBizAreasById(value.EmailTransaction.BizAreaId.Value);
                    value.EmailTransaction.TransactionType = _repository.getTransactionTypeById(value.EmailTransaction.TransactionTypeId.Value);
                    // The attachments list receives a file path, or the text "Not Found" when
                    // there is no attachment record or no file, so the list must already exist on
                    // the model.
                    value.attachments.Add(loadAttachment(_repository.getAttachmentByTxnId(value.EmailTransaction.Id), value.EmailTransaction));
                    value.EmailTransaction.TransactionDisputeDetails = _repository.getTransactionDisputeDetailsByTxnId(value.EmailTransaction.Id).ToList();
                    // Only a disputed transaction gets reason and category filled, and only on the
                    // last dispute detail in the order the repository returned them.
                    if (value.EmailTransaction.TransactionStatus.Description == "Disputed")
                    {
                      

                        value.EmailTransaction.TransactionDisputeDetails.LastOrDefault().DisputeReason = _repository.getDisputeReasonsById(value.EmailTransaction.TransactionDisputeDetails.LastOrDefault().DisputeReasonId.Value);
                        value.EmailTransaction.TransactionDisputeDetails.LastOrDefault().DisputeCategory = _repository.getDisputeCategoriesById(value.EmailTransaction.TransactionDisputeDetails.LastOrDefault().DisputeCategoryId.Value);
                    }
                    break;
                case Email.EEmailTemplate.paymentBatch:

                    break;
                case Email.EEmailTemplate.disputeBatch:

                    break;
            }




            value.user = _repository.UsersToNotify(value.NotifyPayorId, PABRepository.EGroupNotify.allUser).FirstOrDefault();
            value.user.Customer = _repository.getCustomerById(value.user.CustomerId.Value);
            if( EmailUtil.SendEmail(value))
                return "ok";

            return "error";

        }

     

        /// <summary>
        /// Copies the stored file, kept under its server-side FileName, to a sibling named after
        /// the file part of FilePath so the mail shows the uploaded name; an existing copy is
        /// reused, and a failed copy falls back to the stored file's path.
        /// </summary>
        private string loadAttachment(TransactionAttachment file, Transaction txn)
        {
            if (file == null)
                return "Not Found";

            string pathToDirectory = string.Format("~/documents/{0}/{1}/{2}", txn.Id, file.AttachmentType, txn.User.CustomerId);
            string root = HttpContext.Current.Server.MapPath(pathToDirectory);

            if (!System.IO.File.Exists(string.Format("{0}/{1}", root, file.FileName)))
                return "Not Found";

            var copyName = Path.GetFileName(file.FilePath);
            try
            {
                if (!System.IO.File.Exists(string.Format("{0}/{1}", root, copyName)))
                    System.IO.File.Copy(string.Format("{0}/{1}", root, file.FileName), string.Format("{0}/{1}", root, copyName));

                return string.Format("{0}\\{1}", root, copyName);
            }
            catch 
            {
                return string.Format("{0}\\{1}", root, file.FileName);                
            }
            
            
        }

    }
}
