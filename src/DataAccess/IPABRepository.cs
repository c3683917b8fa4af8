/*
 * Data-access contract that Bootstrapper's resolver passes to controllers, implemented by
 * PABRepository. SetUserInfo picks the customer for the instance; the other members fetch lookup
 * rows by id, dispute details, attachments and the users to notify.
 */
using System.Collections.Generic;
using System.Linq;
using PAB.Model;

namespace PAB.DataAccess
{
    public interface IPABRepository
    {
        string Metadata { get; }

        /// <summary>
        /// In PABRepository this must run before the customer-scoped reads; until then they filter
        /// on customer -1.
        /// </summary>
        void SetUserInfo(int userId);

        IQueryable<Transaction> getTransactionById(int id);
        IEnumerable<TransactionStatus> getTransactionStatusById(int id);
        TransactionType getTransactionTypeById(int id);
        Customer getCustomerById(int id);
        BizArea getBizAreasById(int id);
        DisputeReason getDisputeReasonsById(int id);
        DisputeCategory getDisputeCategoriesById(int id);
        IEnumerable<TransactionDisputeDetail> getTransactionDisputeDetailsByTxnId(int txnId);
        IEnumerable<User> UsersToNotify(int customerId, PABRepository.EGroupNotify group);

        TransactionAttachment getAttachmentByTxnId(int txnId);
        IEnumerable<TransactionAttachment> getAttachmentById(int id);
        bool AddTransactionAttachment(TransactionAttachment attachment);
        void UpdateTransactionAttachment(TransactionAttachment attachment);
        void RemoveTransactionAttachment(int id);
    }
}
