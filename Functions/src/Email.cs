/*
 * Sends HTML email through the SMTP host and login held in Settings, and reports the outcome as a
 * bool instead of throwing. The shortest overload fills in Settings.EmailWebsite as the sender and
 * passes everything to the four-argument overload. The attachment overload also adds each listed
 * file path as an attachment and disposes the message in its finally block. SendError formats an
 * exception into an HTML body and sends it through the shortest overload. Any exception raised
 * while building or sending a message is caught and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net;

namespace Functions
{
    public static class Email
    {
        public static bool SendMail(string EmailID, string subject, string message)
        {
            return Email.SendMail(EmailID,subject,message,Settings.EmailWebsite);
        }
        public static bool SendMail(string EmailID,string subject,string message,string senderMail)
        {
            try
            {
                // The MailMessage constructor parses both addresses, so an empty or malformed
                // address throws here and the method returns false.
                MailMessage xMessage = new MailMessage(senderMail,EmailID);
                xMessage.Subject = subject;
                xMessage.Priority = MailPriority.High;
                xMessage.Body = message;
                // The body is marked as HTML, which the <br /> line breaks built by SendError
                // depend on.
                xMessage.IsBodyHtml = true;
                SmtpClient smtpClient = new SmtpClient(Settings.MailSMTP);
                
                NetworkCredential basicAuthenticationInfo =
                    new NetworkCredential(Settings.MailLogin, Settings.MailPass);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = basicAuthenticationInfo;
                smtpClient.Send(xMessage);
                xMessage = null;
                return true;
            }
            catch(Exception)
            {
                return false; 
            }
              
        }

        public static bool SendMail(string EmailID, string subject, string message,string senderMail,List<string> AttachFiles)
        {
            MailMessage xMessage = null;
            try
            {
                xMessage = new MailMessage(senderMail, EmailID);
                xMessage.Subject = subject;
                xMessage.Priority = MailPriority.High;
                xMessage.Body = message;
                xMessage.IsBodyHtml = true;
                // A null list, or a path whose file cannot be opened, throws before anything is
                // sent, so the method returns false.
                foreach (string file in AttachFiles)
                {
                    xMessage.Attachments.Add(new Attachment(file));
                }


                SmtpClient smtpClient = new SmtpClient(Settings.MailSMTP);

                NetworkCredential basicAuthenticationInfo =
                    new NetworkCredential(Settings.MailLogin, Settings.MailPass);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = basicAuthenticationInfo;
                smtpClient.Send(xMessage);

                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                if (xMessage != null)
                {
                    // Mono's MailMessage.Dispose leaves the attached files open, so they are released first.
                    xMessage.Attachments.Dispose();
                    xMessage.Dispose();
                }
            }
        }
        public static bool SendError(Exception ex, string extra = "")
        {
            StringBuilder errorMessage = new StringBuilder();

            // gap returns count copies of "<br />". For example, gap(2) gives "<br /><br />" and
            // gap(0) gives an empty string.
            Func<int, string> gap = (count) => {
                string breaks = "";
                for (int i = 0; i < count; i++)
                {
                    breaks += "<br />";
                }
                return breaks;
            };
            errorMessage.Append("Message:" +gap(1)+ ex.Message + gap(2));
            errorMessage.Append("Stack:" + gap(1) + ex.StackTrace + gap(2));
            errorMessage.Append("Source:" + gap(1) + ex.Source + gap(2));            
            errorMessage.Append("Type:" + gap(1) + ex.GetType().Name + gap(2));
            if(ex is WebException)
            {
                var webException = (WebException)ex;
                // When Response is null, an empty string is appended in its place.
                errorMessage.Append("HTTResponse: "+ (webException.Response != null ? webException.Response.ToString() : "") + gap(2));
            }
             
            if (!string.IsNullOrEmpty(extra))
            {
                errorMessage.Append("Extra: " + gap(1) + extra + gap(2));
            }

            // The caller only learns whether the report was sent. The error details go out in the
            // email and are not returned.
            return Email.SendMail("errors@mail.example", "Error in Videosite.example Updater", errorMessage.ToString());
        }
    }
}
