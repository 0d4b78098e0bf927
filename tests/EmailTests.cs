/*
 * Checks Email.SendMail and Email.SendError by sending mails and reading them back through
 * StandIns.Mail, which finds the single stored mail that contains a given text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Functions;
using Xunit;

namespace Tests
{
    public class EmailTests
    {
        /// <summary>
        /// The derived type lets the test check that the report's Type section shows the
        /// exception's short class name.
        /// </summary>
        class DerivedWebException : WebException
        {
            public DerivedWebException(string message) : base(message)
            {
            }
        }

        [Fact]
        public void SendMailSendsHtmlMailOfHighPriorityFromTheWebsite()
        {
            // A fresh GUID address makes the recipient unique, so StandIns.Mail finds only this
            // mail even when mails from earlier runs remain.
            string to = Guid.NewGuid().ToString("N") + "@mail.example";
            Assert.True(Email.SendMail(to, "Your order", "<b>Thank you</b>"));

            string mail = StandIns.Mail("To: " + to);
            Assert.Contains("From: website@mail.example", mail);
            Assert.Contains("Subject: Your order", mail);
            Assert.Contains("X-Priority: 1", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.EndsWith("<b>Thank you</b>", mail.TrimEnd());
        }

        [Fact]
        public void SendMailGivesFalseForABadOrEmptyAddress()
        {
            Assert.False(Email.SendMail("not an address", "Subject", "Body"));
            Assert.False(Email.SendMail("", "Subject", "Body"));
        }

        [Fact]
        public void SendMailAttachesTheFilesAndSendsNothingWhenOneIsMissing()
        {
            string file = Path.Combine(Path.GetTempPath(), "invoice.txt");
            File.WriteAllText(file, "Invoice");
            string to = Guid.NewGuid().ToString("N") + "@mail.example";
            Assert.True(Email.SendMail(to, "Invoice", "Attached", "sales@mail.example", new List<string> { file }));

            string mail = StandIns.Mail("To: " + to);
            Assert.Contains("From: sales@mail.example", mail);
            Assert.Contains("invoice.txt", mail);

            string missing = Guid.NewGuid().ToString("N") + "@mail.example";
            // The list holds one existing file and one missing file. Sending is expected to fail
            // as a whole: SendMail returns false and no mail for this recipient is stored.
            Assert.False(Email.SendMail(missing, "Invoice", "Attached", "sales@mail.example", new List<string> { file, "/no/such/file.txt" }));
            Assert.Null(StandIns.Mail("To: " + missing));
        }

        [Fact]
        public void SendErrorMailsTheReportWithItsSectionsAndBreaks()
        {
            string extra = Guid.NewGuid().ToString("N");
            Assert.True(Email.SendError(new DerivedWebException("Server gone"), extra));

            string mail = StandIns.Mail(extra);
            Assert.Contains("To: errors@mail.example", mail);
            // The expected text fixes the order of the sections and their <br /> breaks. The
            // exception was never thrown, so Stack and Source are expected to be empty.
            Assert.Contains("Message:<br />Server gone<br /><br />Stack:<br /><br /><br />Source:<br /><br /><br />"
                + "Type:<br />DerivedWebException<br /><br />HTTResponse: <br /><br />Extra: <br />" + extra + "<br /><br />", mail);
        }
    }
}
