/*
 * Exposes the repository's data to a Breeze client through Web API: one action returns the
 * metadata, one saves a JSON save bundle, and the GET actions return IQueryable sources that the
 * Breeze attribute lets the client filter, sort and page through its query string. Each instance
 * passes the current WebSecurity user id to the repository in its constructor, before any action
 * runs. Lookups and TransactionCounters gather several repository results into one anonymous
 * object, so the client can load reference data and counts in a single request.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Breeze.ContextProvider;
using Breeze.WebApi2;
using Newtonsoft.Json.Linq;
using PAB.DataAccess;
using PAB.Model;
using PABHtml.Infrastructure.AuthAttributes;
using WebMatrix.WebData;


namespace PABHtml.Controllers
{
    [BreezeController]
    public class BreezeController : ApiController
    {
        readonly IPABRepository _repository;

        /// <summary>
        /// Web API builds a controller per request, so SetUserInfo receives the id of the user
        /// making that request.
        /// </summary>
        public BreezeController(IPABRepository repository)
        {
            _repository = repository;
            _repository.SetUserInfo(WebSecurity.CurrentUserId);
        }

        [HttpGet]
        public string Metadata()
        {
            return _repository.Metadata;
        }

        /// <summary>
        /// Breeze posts the client's pending changes as one JSON bundle; the repository applies
        /// them and the SaveResult carries the saved entities back to the client.
        /// </summary>
        [HttpPost]
        public SaveResult SaveChanges(JObject saveBundle)
        {
            return ((PABRepository)_repository).SaveChanges(saveBundle);
        }

        [HttpGet]
        public IQueryable<Transaction> Transactions()
        {
            return ((PABRepository)_repository).getCustomerTransactions();
        }

        [HttpGet]
        public IQueryable<TransactionRelatedNumber> TransactionRelatedNumbers()
        {
            return ((PABRepository)_repository).getTransactionRelatedNumbers();
        }

        [HttpGet]
        public IQueryable<TransactionDisputeDetail> TransactionDisputeDetails()
        {
            return ((PABRepository)_repository).getTransactionDisputeDetail();
        }

        [HttpGet]
        public IQueryable<TransactionComment> TransactionComments()
        {
            return ((PABRepository)_repository).getTransactionComments();
        }

        [HttpGet]
        public IQueryable<PABTask> Tasks()
        {
            return ((PABRepository)_repository).getTasks();
        }

        /// <summary>
        /// Sorts newest first by MofidiedOn; the result is still a query, so client filters and
        /// paging are applied to it.
        /// </summary>
        [HttpGet]
        public IQueryable<TransactionHistory> TransactionHistory()
        {
            return ((PABRepository)_repository).getTransactionHistory().OrderByDescending(h => h.MofidiedOn);
        }

        [HttpGet]
        public IQueryable<TransactionAttachment> Attachment()
        {
            return ((PABRepository)_repository).getAttachments();
        }

        [HttpGet]
        public IQueryable<User> Users()
        {
            return ((PABRepository)_repository).getUsers();
        }

        /// <summary>
        /// Billers and Payors both return the same getCustomers result, wrapped with AsQueryable.
        /// </summary>
        [HttpGet]
        public IQueryable<Customer> Billers()
        {
            return ((PABRepository)_repository).getCustomers().AsQueryable();
        }

        [HttpGet]
        public IQueryable<Customer> Payors()
        {
            return ((PABRepository)_repository).getCustomers().AsQueryable();
        }

        [HttpGet]

        public IQueryable<CustomerRelation> CustomerRelation()
        {
            return ((PABRepository)_repository).getCustomerRelations().AsQueryable();

        }

        /// <summary>
        /// Runs only when RestrictAccess with Permissions.p2 lets the request through; otherwise
        /// the filter throws before this body.
        /// </summary>
        [HttpGet]
        [RestrictAccess(Permissions.p2)]
        public string Test()
        {
            return "OKOK";
        }

        /// <summary>
        /// Null customers is the only case checked: it short-circuits to { ErrorCustomerNull = true
        /// } without loading any other lookup, so the client must test that flag before reading the
        /// lookup lists.
        /// </summary>
        [HttpGet]
        public object Lookups()
        {
            var customers = ((PABRepository)_repository).getCustomers();
            if (customers != null)
            {
                var BizAreas = ((PABRepository)_repository).getBizAreas();
                var TransactionStatuses = ((PABRepository)_repository).getTransactionStatuses();
                var TransactionTypes = ((PABRepository)_repository).getTransactionTypes();
                var currentCustomer = ((PABRepository)_repository).getCurrent();

                var DisputeReasons = ((PABRepository)_repository).getDisputeReasons();
                var DisputeCategories = ((PABRepository)_repository).getDisputeCategories();
                var Cities = ((PABRepository)_repository).getCities();
                var Countries = ((PABRepository)_repository).getCountries();
                var States = ((PABRepository)_repository).getStates();
                var IsAuthenticated = WebSecurity.IsAuthenticated;
                var CurrentUserId = WebSecurity.CurrentUserId;
                var CurrentUserName = WebSecurity.CurrentUserName;

                // User identity comes from WebSecurity rather than the repository and is nested as
                // CurrentLoggedUser.
                var currentLoggedUser = new { CurrentUserId, CurrentUserName, IsAuthenticated };

                return new { BizAreas, TransactionStatuses, TransactionTypes, Customers = customers, Current = currentCustomer, DisputeReasons, DisputeCategories, Cities, Countries, States, CurrentLoggedUser = currentLoggedUser };
            }
            return new { ErrorCustomerNull = true };
        }

        [HttpGet]
        public object TransactionCounters()
        {
            // Copies the ten biller and payor counters into a flat object so the client gets plain
            // numbers.
            var transactionCount = ((PABRepository)_repository).getTransactionCounts();

            return new
            {
                transactionCount.BillerAll, transactionCount.BillerApproved, transactionCount.BillerDisputed, transactionCount.BillerPending, transactionCount.BillerVerified,
                transactionCount.PayorAll, transactionCount.PayorApproved, transactionCount.PayorDisputed, transactionCount.PayorPending, transactionCount.PayorVerified
            };
        }

        /// <summary>
        /// Reports the WebSecurity state as it is; for an anonymous caller IsAuthenticated is false
        /// and the id is not a real user id.
        /// </summary>
        [HttpGet]
        public object CurrentUser()
        {
            var IsAuthenticated = WebSecurity.IsAuthenticated;
            var CurrentUserId = WebSecurity.CurrentUserId;
            var CurrentUserName = WebSecurity.CurrentUserName;
            return new { CurrentUserId, CurrentUserName, IsAuthenticated };
        }

        [HttpGet]
        public string Ping()
        {
            return "pong";
        }
    }
}
