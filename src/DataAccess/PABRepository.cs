/*
 * Reads and writes the PAB model's rows in PostgreSQL through Dapper, and serves them to Breeze as
 * a ContextProvider. Every call opens its own connection, derives the table name from the entity
 * type (Table) and the columns from its data properties (Columns), and returns rows ordered by Id.
 * SetUserInfo stores the signed-in user's customer in customerId, and the customer-scoped getters
 * filter on it, so it must be called first or they filter on -1. Breeze saves go through
 * SaveChangesCore, which applies inserts, updates and deletes inside one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Breeze.ContextProvider;
using Dapper;
using Npgsql;
using PAB.Model;

namespace PAB.DataAccess
{
    /// <summary>
    /// Result row of getTransactionCounts: Dapper fills each property from the query column with
    /// the same name. Biller counts cover transactions the customer bills, Payor counts those it
    /// pays, split by status description.
    /// </summary>
    public class TransactionCounts
    {
        public int BillerAll { get; set; }
        public int BillerApproved { get; set; }
        public int BillerDisputed { get; set; }
        public int BillerPending { get; set; }
        public int BillerVerified { get; set; }
        public int PayorAll { get; set; }
        public int PayorApproved { get; set; }
        public int PayorDisputed { get; set; }
        public int PayorPending { get; set; }
        public int PayorVerified { get; set; }
    }

    public class PABRepository : ContextProvider, IPABRepository
    {
        public enum EGroupNotify
        {
            allUser
        }

        const string CustomerTransactionIds = "select Id from Transactions where BillerId = @customerId or PayorId = @customerId";

        /// <summary>
        /// Read once, when the class is first used; a missing PayAnyBizDB entry makes the type
        /// initializer throw.
        /// </summary>
        static readonly string connectionString = ConfigurationManager.ConnectionStrings["PayAnyBizDB"].ConnectionString;

        /// <summary>
        /// Customer whose rows the scoped getters return; it stays -1 until SetUserInfo finds a
        /// user with a customer.
        /// </summary>
        int customerId = -1;

        /// <summary>
        /// Returns a connection that is already open; each caller owns it and disposes it with
        /// using.
        /// </summary>
        static IDbConnection Open()
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        // EF's plural table names: City -> Cities, TransactionStatus -> TransactionStatuses, User -> Users.
        static string Table(Type type)
        {
            var name = type.Name;
            // A final y becomes ies, e.g. TransactionHistory -> TransactionHistories, BizArea ->
            // BizAreas through the last branch.
            if (name.EndsWith("y"))
                return name.Substring(0, name.Length - 1) + "ies";
            return name + (name.EndsWith("s") ? "es" : "s");
        }

        /// <summary>
        /// The where text is spliced into the SQL, so only values may go through param. The default
        /// "true" returns every row, and the list is read in full before the connection closes.
        /// </summary>
        static List<T> Rows<T>(string where = "true", object param = null)
        {
            using (var db = Open())
            {
                return db.Query<T>(string.Format("select * from {0} where {1} order by Id", Table(typeof(T)), where), param).ToList();
            }
        }

        static T RowById<T>(int id)
        {
            // First row with that Id, or null for these classes when none matches.
            return Rows<T>("Id = @id", new { id }).FirstOrDefault();
        }

        // The value columns of an entity; navigation properties and collections are not stored.
        static List<string> Columns(Type type)
        {
            // Id is left out because the database assigns it. Insert and Update rely on each
            // remaining name being both a column and a property, which Dapper binds as @Name.
            return type.GetProperties().Where(p => p.Name != "Id" && IsDataProperty(p)).Select(p => p.Name).ToList();
        }

        static int Insert(IDbConnection db, object entity, IDbTransaction transaction = null)
        {
            var columns = Columns(entity.GetType());
            var sql = string.Format("insert into {0} ({1}) values ({2}) returning Id", Table(entity.GetType()),
                string.Join(", ", columns), string.Join(", ", columns.Select(c => "@" + c)));
            return db.ExecuteScalar<int>(sql, entity, transaction);
        }

        static void Update(IDbConnection db, object entity, IDbTransaction transaction = null)
        {
            // Every data column is written, changed or not; a row with no matching Id updates
            // nothing and raises no error.
            var sql = string.Format("update {0} set {1} where Id = @Id", Table(entity.GetType()),
                string.Join(", ", Columns(entity.GetType()).Select(c => c + " = @" + c)));
            db.Execute(sql, entity, transaction);
        }

        static void Delete(IDbConnection db, Type type, int id, IDbTransaction transaction = null)
        {
            db.Execute(string.Format("delete from {0} where Id = @id", Table(type)), new { id }, transaction);
        }

        IQueryable<T> RowsOfCustomerTransactions<T>()
        {
            // Rows of T whose TransactionId is one of the customer's transactions, so T's table
            // needs a TransactionId column. The whole list is loaded first, so any query on the
            // IQueryable runs in memory.
            return Rows<T>("TransactionId in (" + CustomerTransactionIds + ")", new { customerId }).AsQueryable();
        }

        public void SetUserInfo(int userId)
        {
            // userId is looked up as an Id in Users; an unknown user or one without a customer
            // leaves customerId at -1.
            customerId = RowById<User>(userId)?.CustomerId ?? -1;
        }

        public string Metadata
        {
            // Passes every public type in Transaction's namespace, from the assembly that holds
            // Transaction, to BuildJsonMetadata.
            get { return BuildJsonMetadata(typeof(Transaction).Assembly.GetTypes().Where(t => t.IsPublic && t.Namespace == typeof(Transaction).Namespace)); }
        }

        // Stores a Breeze save bundle in one database transaction; added rows get the database's keys.
        protected override List<KeyMapping> SaveChangesCore(List<EntityInfo> entityInfos)
        {
            var keyMappings = new List<KeyMapping>();
            using (var db = Open())
            using (var transaction = db.BeginTransaction())
            {
                foreach (var info in entityInfos)
                {
                    // Each entity needs a public Id property: inserts read it and set it through
                    // key, and deletes cast it to int.
                    var key = info.Entity.GetType().GetProperty("Id");
                    if (info.EntityState == EntityState.Added)
                    {
                        // The key Breeze sent is saved before the insert overwrites Id with the
                        // database's value, so the KeyMapping pairs each sent key with the real
                        // one.
                        var tempValue = key.GetValue(info.Entity);
                        key.SetValue(info.Entity, Insert(db, info.Entity, transaction));
                        keyMappings.Add(new KeyMapping { EntityTypeName = info.Entity.GetType().FullName, TempValue = tempValue, RealValue = key.GetValue(info.Entity) });
                    }
                    else if (info.EntityState == EntityState.Modified)
                        Update(db, info.Entity, transaction);
                    else
                        Delete(db, info.Entity.GetType(), (int)key.GetValue(info.Entity), transaction);
                }
                // Commit runs only after every statement succeeded; an exception skips it, and
                // disposing the uncommitted transaction rolls all of the statements back.
                transaction.Commit();
            }
            return keyMappings;
        }

        public IQueryable<Transaction> getCustomerTransactions()
        {
            // Transactions where the customer is biller or payor; navigation properties stay null
            // because select * fills only columns.
            return Rows<Transaction>("Id in (" + CustomerTransactionIds + ")", new { customerId }).AsQueryable();
        }

        public IQueryable<TransactionRelatedNumber> getTransactionRelatedNumbers()
        {
            return RowsOfCustomerTransactions<TransactionRelatedNumber>();
        }

        public IQueryable<TransactionDisputeDetail> getTransactionDisputeDetail()
        {
            return RowsOfCustomerTransactions<TransactionDisputeDetail>();
        }

        public IQueryable<TransactionComment> getTransactionComments()
        {
            return RowsOfCustomerTransactions<TransactionComment>();
        }

        public IQueryable<PABTask> getTasks()
        {
            return RowsOfCustomerTransactions<PABTask>();
        }

        public IQueryable<TransactionHistory> getTransactionHistory()
        {
            return RowsOfCustomerTransactions<TransactionHistory>();
        }

        public IQueryable<TransactionAttachment> getAttachments()
        {
            return RowsOfCustomerTransactions<TransactionAttachment>();
        }

        public IQueryable<User> getUsers()
        {
            // Only the users of the current customer.
            return Rows<User>("CustomerId = @customerId", new { customerId }).AsQueryable();
        }

        public List<Customer> getCustomers()
        {
            // Every customer, not only those the current customer deals with.
            return Rows<Customer>();
        }

        public List<CustomerRelation> getCustomerRelations()
        {
            // Only the relation rows whose CustomerId is the current customer.
            return Rows<CustomerRelation>("CustomerId = @customerId", new { customerId });
        }

        public Customer getCurrent()
        {
            // The current customer's row, or null when no row has Id customerId.
            return RowById<Customer>(customerId);
        }

        public List<BizArea> getBizAreas()
        {
            return Rows<BizArea>();
        }

        public List<TransactionStatus> getTransactionStatuses()
        {
            return Rows<TransactionStatus>();
        }

        public List<TransactionType> getTransactionTypes()
        {
            return Rows<TransactionType>();
        }

        public List<DisputeReason> getDisputeReasons()
        {
            return Rows<DisputeReason>();
        }

        public List<DisputeCategory> getDisputeCategories()
        {
            return Rows<DisputeCategory>();
        }

        public List<City> getCities()
        {
            return Rows<City>();
        }

        public List<Country> getCountries()
        {
            return Rows<Country>();
        }

        public List<PAB.Model.State> getStates()
        {
            return Rows<PAB.Model.State>();
        }

        public TransactionCounts getTransactionCounts()
        {
            using (var db = Open())
            {
                // Ten counts in one pass with PostgreSQL's count(*) filter; an aggregate without
                // group by always gives exactly the one row QuerySingle requires. The left join
                // keeps transactions without a status, which count only in the All columns.
                // Example: billing one Approved transaction and paying one Disputed one gives
                // BillerAll 1, BillerApproved 1, PayorAll 1, PayorDisputed 1 and 0 elsewhere.
                return db.QuerySingle<TransactionCounts>(@"select
                    count(*) filter (where t.BillerId = @customerId) as BillerAll,
                    count(*) filter (where t.BillerId = @customerId and s.Description = 'Approved') as BillerApproved,
                    count(*) filter (where t.BillerId = @customerId and s.Description = 'Disputed') as BillerDisputed,
                    count(*) filter (where t.BillerId = @customerId and s.Description = 'Pending') as BillerPending,
                    count(*) filter (where t.BillerId = @customerId and s.Description = 'Verified') as BillerVerified,
                    count(*) filter (where t.PayorId = @customerId) as PayorAll,
                    count(*) filter (where t.PayorId = @customerId and s.Description = 'Approved') as PayorApproved,
                    count(*) filter (where t.PayorId = @customerId and s.Description = 'Disputed') as PayorDisputed,
                    count(*) filter (where t.PayorId = @customerId and s.Description = 'Pending') as PayorPending,
                    count(*) filter (where t.PayorId = @customerId and s.Description = 'Verified') as PayorVerified
                    from Transactions t left join TransactionStatuses s on s.Id = t.TransactionStatusId", new { customerId });
            }
        }

        public IQueryable<Transaction> getTransactionById(int id)
        {
            // Not scoped to the current customer. Each transaction found gets its User loaded from
            // UserId; its other navigation properties stay null.
            var transactions = Rows<Transaction>("Id = @id", new { id });
            foreach (var transaction in transactions)
                transaction.User = transaction.UserId == null ? null : RowById<User>(transaction.UserId.Value);
            return transactions.AsQueryable();
        }

        public IEnumerable<TransactionStatus> getTransactionStatusById(int id)
        {
            // A list of zero or one status, unlike the single-row lookups below.
            return Rows<TransactionStatus>("Id = @id", new { id });
        }

        public TransactionType getTransactionTypeById(int id)
        {
            return RowById<TransactionType>(id);
        }

        public Customer getCustomerById(int id)
        {
            return RowById<Customer>(id);
        }

        public BizArea getBizAreasById(int id)
        {
            return RowById<BizArea>(id);
        }

        public DisputeReason getDisputeReasonsById(int id)
        {
            return RowById<DisputeReason>(id);
        }

        public DisputeCategory getDisputeCategoriesById(int id)
        {
            return RowById<DisputeCategory>(id);
        }

        public Bank getBankById(int id)
        {
            return RowById<Bank>(id);
        }

        public City getCityById(int id)
        {
            return RowById<City>(id);
        }

        public PAB.Model.State getStateById(int id)
        {
            return RowById<PAB.Model.State>(id);
        }

        public IEnumerable<TransactionDisputeDetail> getTransactionDisputeDetailsByTxnId(int txnId)
        {
            // Every dispute detail of the transaction, in Id order, for any customer.
            return Rows<TransactionDisputeDetail>("TransactionId = @txnId", new { txnId });
        }

        public IEnumerable<User> UsersToNotify(int customerId, EGroupNotify group)
        {
            // The customerId parameter hides the field, so this reads the given customer's users,
            // not the current customer's.
            return Rows<User>("CustomerId = @customerId", new { customerId });
        }

        public TransactionAttachment getAttachmentByTxnId(int txnId)
        {
            // The attachment with the lowest Id for that transaction, or null when it has none.
            return Rows<TransactionAttachment>("TransactionId = @txnId", new { txnId }).FirstOrDefault();
        }

        public IEnumerable<TransactionAttachment> getAttachmentById(int id)
        {
            return Rows<TransactionAttachment>("Id = @id", new { id });
        }

        public bool AddTransactionAttachment(TransactionAttachment attachment)
        {
            using (var db = Open())
            {
                // Runs on its own connection, outside any transaction, and writes the new key back
                // into the attachment; the method returns true or throws.
                attachment.Id = Insert(db, attachment);
            }
            return true;
        }

        public void UpdateTransactionAttachment(TransactionAttachment attachment)
        {
            using (var db = Open())
            {
                // Overwrites the row whose Id matches attachment.Id.
                Update(db, attachment);
            }
        }

        public void RemoveTransactionAttachment(int id)
        {
            using (var db = Open())
            {
                Delete(db, typeof(TransactionAttachment), id);
            }
        }
    }
}
