/*
 * Carries the data for one outgoing notification: the transaction or transactions it concerns,
 * addressing and body text, attachment strings, the notification type and the template choice. The
 * constructor starts the transaction list and attachment list empty so callers can add to them at
 * once, while EmailTransactionIds is not set and stays null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web;
using PAB.Model;

namespace PABHtml.Models
{
    public class Email
    {
        /// <summary>
        /// Each member has an explicit number, so reordering members does not change their stored
        /// or compared values.
        /// </summary>
        public enum ENotificationType 
        {
            StatusChange = 0,
            AttachmentsChange = 1,
            UserRegister = 2,
            UserDuplicate = 3
        }

        // Int
        public int TransactionId { get; set; }

        public int NotifyPayorId { get; set; }

        public int NotifyBillerId { get; set; }

        // Transaction
        public Transaction EmailTransaction { get; set; }

        public List<Transaction> EmailTransactionList { get; set; }
        public List<int> EmailTransactionIds { get; set; }

        // String
        public string subject { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string cc { get; set; }
        public string body { get; set; }
        public string tempPassword { get; set; }

        public List<string> attachments { get; set; }


        public ENotificationType NotificationType { get; set; }
        public User user { get; set; }


        public string EmailBodyHTML { get; set; }

        public enum EEmailTemplate
        {
            paymentBatch = 0,
            disputeBatch = 1,
            singleEmail = 2
        }
        public EEmailTemplate emailTemplate { get; set; }

        public Email()
        {
            this.EmailTransactionList = new List<Transaction>();
            this.attachments = new List<string>();
        }
    }
}
