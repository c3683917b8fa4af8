/*
 * Builds and sends a notification email. SendEmail gathers recipients, cc and the attachment files
 * that exist into an HTML MailMessage, with the body built by Body, then delivers it with the
 * delivery method and pickup folder from Web.config's smtp section. For the singleEmail template,
 * Body adds a table of the transaction's details, each value HTML-encoded by Row.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Web;
using PABHtml.Models;

namespace PABHtml.Infrastructure
{
    public static class EmailUtil
    {
        // Sends the notice as Web.config's mail settings say; false when sending fails.
        public static bool SendEmail(Email email)
        {
            // If the section is absent, settings is null, and creating the client below throws a
            // NullReferenceException that the catch does not turn into false.
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            var message = new MailMessage { Subject = email.subject, Body = Body(email), IsBodyHtml = true };
            if (!string.IsNullOrEmpty(email.from))
                message.From = new MailAddress(email.from);
            // The user's address and the to address both go in To, and empty ones are skipped;
            // email.user must be set.
            foreach (var to in new[] { email.user.Email, email.to }.Where(a => !string.IsNullOrEmpty(a)))
                message.To.Add(to);
            if (!string.IsNullOrEmpty(email.cc))
                message.CC.Add(email.cc);
            // Paths that don't exist are skipped without notice.
            foreach (var path in email.attachments.Where(File.Exists))
                message.Attachments.Add(new Attachment(path));

            // Only SmtpException yields false; other exceptions propagate, and finally still
            // disposes the message along with its attachment files.
            try
            {
                // Mono's SmtpClient takes the host and sender from the settings, but not the delivery method.
                using (var client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod, PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation })
                {
                    client.Send(message);
                }
                return true;
            }
            catch (SmtpException)
            {
                return false;
            }
            finally
            {
                message.Dispose();
            }
        }

        static string Body(Email email)
        {
            // email.body goes into the HTML as it is; only the table values are encoded.
            var body = new StringBuilder("<p>" + email.body + "</p>");
            var transaction = email.EmailTransaction;
            // Other templates get only the paragraph. The table reads TransactionStatus, Biller,
            // Payor, BizArea and TransactionType, which must all be loaded, since PABRepository's
            // reads leave navigation properties null.
            if (email.emailTemplate == Email.EEmailTemplate.singleEmail)
            {
                body.Append("<table>");
                Row(body, "Transaction", transaction.Id.ToString());
                Row(body, "Status", transaction.TransactionStatus.Description);
                Row(body, "Biller", transaction.Biller.Name);
                Row(body, "Payor", transaction.Payor.Name);
                Row(body, "Business area", transaction.BizArea.Description);
                Row(body, "Type", transaction.TransactionType.Description);
                if (transaction.TransactionStatus.Description == "Disputed")
                {
                    // The reason and category come from the last entry of the list, which must be
                    // loaded and non-empty or Last throws.
                    var dispute = transaction.TransactionDisputeDetails.Last();
                    Row(body, "Dispute reason", dispute.DisputeReason.Description);
                    Row(body, "Dispute category", dispute.DisputeCategory.Description);
                }
                body.Append("</table>");
            }
            return body.ToString();
        }

        static void Row(StringBuilder body, string label, string value)
        {
            // The label goes in raw and the value encoded, e.g. the value A & B appears as A &amp;
            // B in the HTML.
            body.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", label, HttpUtility.HtmlEncode(value));
        }
    }
}
