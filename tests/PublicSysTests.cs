/*
 * Drives PublicSys and its activation dialog by clicking the dialog's buttons from code, then
 * checks the requests that the licensing server logged. The constructor resets the static
 * PublicSys names and deletes the licence file before each test. IsValidWithUser runs IsValid,
 * waits on Application.Idle until an Info form is open, and then runs the test's clicks on that
 * form.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using BridaRex;
using Xunit;

namespace Tests
{
    public class PublicSysTests
    {
        /// <summary>
        /// The path is built from the company and software names set in the constructor. The file
        /// test writes the licence here and expects IsOnlineLicenseValid to read it.
        /// </summary>
        static string LicenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Some Company", "Some App", "Some App.dat");

        public PublicSysTests()
        {
            PublicSys.SoftwareName = "Some App";
            PublicSys.SoftwareID = "P1";
            PublicSys.CompanyName = "Some Company";
            File.Delete(LicenseFile);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // The search covers nested controls. Single throws when no control, or more than one,
            // has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        /// <summary>Runs IsValid; once its dialog shows, the user does what user says.</summary>
        static bool IsValidWithUser(Action<Form> user)
        {
            // The clicks run inside the dialog's message loop, so an assertion failure is captured
            // there and rethrown after IsValid returns, keeping its original stack trace.
            ExceptionDispatchInfo failure = null;
            EventHandler idle = null;
            // The handler is declared as null first so the lambda can refer to itself when it
            // unsubscribes.
            idle = (sender, e) =>
            {
                Form info = Application.OpenForms.OfType<Info>().FirstOrDefault();
                // Idle events also fire before the dialog exists, so the handler waits until an
                // Info form is open.
                if (info == null)
                    return;
                // The handler unsubscribes before acting, so the clicks run once even though they
                // raise further idle events.
                Application.Idle -= idle;
                try
                {
                    user(info);
                }
                catch (Exception ex)
                {
                    failure = ExceptionDispatchInfo.Capture(ex);
                    // Closing the form on failure ends the dialog, so that IsValid returns instead
                    // of waiting for a user.
                    info.Close();
                }
            };
            Application.Idle += idle;
            bool valid = PublicSys.IsValid();
            // The handler is removed again in case the dialog never opened, so it cannot act
            // during later tests.
            Application.Idle -= idle;
            if (failure != null)
                failure.Throw();
            return valid;
        }

        [Fact]
        public void AuthenticateWithAWrongAccessCodeGivesFalseAndOpensNothing()
        {
            Assert.False(new PublicSys().Authenticate("wrong code", "Some App", "P1", "Some Company"));
            Assert.Empty(Application.OpenForms);
        }

        [Fact]
        public void IsValidOpensTheDialogWithoutALicenseAndClosingItGivesFalse()
        {
            string title = null;
            Assert.False(IsValidWithUser(info =>
            {
                title = info.Text;
                Click(info, "btnClose");
            }));
            // The title is captured inside the dialog and checked after IsValid returns. It is
            // expected to be "Activate " followed by the software name.
            Assert.Equal("Activate Some App", title);
        }

        [Fact]
        public void IsOnlineLicenseValidPostsTheLicenseFileToTheServer()
        {
            Assert.False(PublicSys.IsOnlineLicenseValid());

            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            // The encrypted file holds three lines: the MAC address, the sale code, and the
            // product code. The posted fields are expected to repeat them in that order.
            File.WriteAllText(LicenseFile, new SecurityLic.Security(Globals.GoodCode).EncryptData("02FC00000001\nSALE-1\nP1"));
            Assert.False(PublicSys.IsOnlineLicenseValid());
            Assert.EndsWith("/api/islicensevalid {'macaddr': '02FC00000001', 'salecode': 'SALE-1', 'prodcode': 'P1'}", StandIns.LastRequest());
        }

        [Fact]
        public void TheDialogChecksTheRegistrationCodeWithTheServer()
        {
            Assert.False(IsValidWithUser(info =>
            {
                Assert.True(Find<GroupBox>(info, "grpRegCode").Visible);
                // The first step shows the registration code, with Prev disabled. Next on an empty
                // code only shows a message.
                Assert.False(Find<Button>(info, "btnPrev").Enabled);
                Click(info, "btnNext");
                Assert.Equal("Please type your Order/Registration code.", Find<Label>(info, "lblErr").Text);

                Find<TextBox>(info, "txtRegCode").Text = "SALE-2";
                Click(info, "btnNext");
                // With the server's own reply, the open-sale check leads to the info step, which
                // names a support address and disables Next.
                Assert.EndsWith("/api/issaleopen {'salecode': 'SALE-2'}", StandIns.LastRequest());
                Assert.True(Find<GroupBox>(info, "grpInfo").Visible);
                Assert.Contains("support@licensing.example", Find<Label>(info, "lblInfo").Text);
                Assert.False(Find<Button>(info, "btnNext").Enabled);

                Click(info, "btnPrev");
                Assert.True(Find<GroupBox>(info, "grpRegCode").Visible);
                // Through needs a result type, so the lambda returns 0. With nothing listening,
                // the dialog reports that it cannot reach the server.
                StandIns.Through(null, () => { Click(info, "btnNext"); return 0; });
                Assert.Equal("Error reaching server!", Find<Label>(info, "lblErr").Text);

                // A reply of "true" to the open-sale check moves the dialog on to the customer
                // details step.
                StandIns.Through("true", () => { Click(info, "btnNext"); return 0; });
                Assert.True(Find<GroupBox>(info, "grpYourDet").Visible);
                Click(info, "btnClose");
            }));
        }

        [Fact]
        public void RegistrationSendsTheCustomerDetailsAndReportsARefusal()
        {
            Assert.False(IsValidWithUser(info =>
            {
                Find<TextBox>(info, "txtRegCode").Text = "SALE-3";
                StandIns.Through("true", () => { Click(info, "btnNext"); return 0; });

                Find<TextBox>(info, "txtEmail").Text = "ann@mail.example";
                Click(info, "btnNext");
                // The name is checked before the email, and each empty field gets its own message.
                Assert.Equal("Please type your name.", Find<Label>(info, "lblErr").Text);
                Find<TextBox>(info, "txtName").Text = "Ann";
                Find<TextBox>(info, "txtEmail").Text = "";
                Click(info, "btnNext");
                Assert.Equal("Please type your email address.", Find<Label>(info, "lblErr").Text);

                Find<TextBox>(info, "txtEmail").Text = "ann@mail.example";
                Click(info, "btnNext");
                Assert.Equal("Error updating order.", Find<Label>(info, "lblErr").Text);
                // The registration posts this machine's MAC address along with the codes and the
                // customer details. The server refuses it, so the dialog shows "Error updating
                // order." and no licence file is written.
                Assert.EndsWith("/api/registersoftware {'macaddr': '" + SysBasic.SysBasic.GetNetworkAdapterDetail().MACAddress
                    + "', 'salecode': 'SALE-3', 'prodcode': 'P1', 'custname': 'Ann', 'custemail': 'ann@mail.example'}", StandIns.LastRequest());
                Click(info, "btnClose");
            }));
            Assert.False(File.Exists(LicenseFile));
        }
    }
}
