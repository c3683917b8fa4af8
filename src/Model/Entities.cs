/*
 * Plain data classes that PABRepository reads and writes. Each one maps to a table named by its
 * class name in plural, whose columns are its value properties, with Id as the key the database
 * assigns. The nullable properties ending in Id hold references to other rows. The object and list
 * properties beside them are filled only by code that sets them, as getTransactionById does for
 * User.
 */
using System;
using System.Collections.Generic;

namespace PAB.Model
{
    /// <summary>
    /// BillerId and PayorId both refer to Customers; PABRepository scopes transactions to a
    /// customer who is either party.
    /// </summary>
    public class Transaction
    {
        public int Id { get; set; }
        public int? TransactionStatusId { get; set; }
        public int? TransactionTypeId { get; set; }
        public int? BizAreaId { get; set; }
        public int? BillerId { get; set; }
        public int? PayorId { get; set; }
        /// <summary>
        /// getTransactionById loads User from this id and leaves it null when the id is null.
        /// </summary>
        public int? UserId { get; set; }

        public TransactionStatus TransactionStatus { get; set; }
        public TransactionType TransactionType { get; set; }
        public BizArea BizArea { get; set; }
        public Customer Biller { get; set; }
        public Customer Payor { get; set; }
        public User User { get; set; }
        /// <summary>
        /// EmailUtil reports the last entry of this list for a disputed transaction.
        /// </summary>
        public List<TransactionDisputeDetail> TransactionDisputeDetails { get; set; }
    }

    /// <summary>
    /// Statuses are matched by Description text: getTransactionCounts looks for Approved, Disputed,
    /// Pending and Verified, and EmailUtil for Disputed.
    /// </summary>
    public class TransactionStatus
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class TransactionType
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Like the other classes with a TransactionId, a customer sees these rows only through its own
    /// transactions, via RowsOfCustomerTransactions.
    /// </summary>
    public class TransactionRelatedNumber
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
    }

    public class TransactionDisputeDetail
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
        public int? DisputeReasonId { get; set; }
        public int? DisputeCategoryId { get; set; }

        public DisputeReason DisputeReason { get; set; }
        public DisputeCategory DisputeCategory { get; set; }
    }

    public class TransactionComment
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
    }

    public class TransactionHistory
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
        /// <summary>
        /// This exact spelling is the column name that Dapper maps and the tests insert and read,
        /// so property and column must change together.
        /// </summary>
        public DateTime MofidiedOn { get; set; }
    }

    /// <summary>
    /// Insert and Update write every one of these value properties as a column.
    /// </summary>
    public class TransactionAttachment
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
        public int AttachmentType { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileExtension { get; set; }
        public bool Active { get; set; }
        public bool ViewableByOtherParty { get; set; }
    }

    public class PABTask
    {
        public int Id { get; set; }
        public int? TransactionId { get; set; }
    }

    /// <summary>
    /// The tests give a user the same Id here as its UserId in UserProfile, which is what lets
    /// SetUserInfo take a membership id.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        /// <summary>
        /// SetUserInfo reads this; null leaves the repository's customer at -1.
        /// </summary>
        public int? CustomerId { get; set; }
        public string Email { get; set; }

        public Customer Customer { get; set; }
    }

    public class Customer
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class CustomerRelation
    {
        public int Id { get; set; }
        public int? CustomerId { get; set; }
    }

    public class BizArea
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class DisputeReason
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class DisputeCategory
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Only Id is mapped, so Dapper drops any other columns that select * returns for these rows.
    /// </summary>
    public class City
    {
        public int Id { get; set; }
    }

    public class Country
    {
        public int Id { get; set; }
    }

    public class State
    {
        public int Id { get; set; }
    }

    public class Bank
    {
        public int Id { get; set; }
    }
}
