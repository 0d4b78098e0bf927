/*
 * Runs a modal activation wizard that takes a sale code, checks it with the server, then takes
 * name and email and registers this machine. The three group boxes act as pages. ShowPanel records
 * curPanel and has SetPanel show the matching box, and the Next and Prev handlers branch on
 * curPanel to move between pages. A successful registration puts the machine's MAC address in
 * licKey and closes the form, while the Close button sets licKey to empty. GetLicKey shows the
 * dialog and returns licKey once it closes, so callers read an empty or null result as not
 * activated.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net;

using SysBasic;
using SecurityLic;

namespace BridaRex
{
    public partial class Info : Form
    {
        /// <summary>
        /// Pages of the wizard; pnlNone only marks the state before the first ShowPanel call and
        /// shows no page.
        /// </summary>
        public enum RegPanel
        {
            pnlNone,
            pnlGetRegCode,
            pnlGetCustInfo,
            pnlInvalid
        }

        /// <summary>
        /// Page now on screen; btnNext_Click and btnPrev_Click branch on it to decide what the
        /// buttons do.
        /// </summary>
        RegPanel curPanel;
        /// <summary>
        /// MAC address returned by a successful registration, set to empty by the Close button and
        /// handed back by GetLicKey.
        /// </summary>
        string licKey;
        /// <summary>
        /// Product identifier sent to the server with the registration.
        /// </summary>
        string prodCode;
        string softName;

        #region Constractor(s)
        
        /// <summary>
        /// InitializeComponent must run before ShowPanel, since ShowPanel works on the
        /// designer-created controls; the form opens on the sale-code page.
        /// </summary>
        public Info(string softID, string softwareName)
        {
            prodCode = softID;
            softName = softwareName;
            
            curPanel = RegPanel.pnlNone;
            InitializeComponent();
            Text = "Activate " + softwareName;

            ShowPanel(RegPanel.pnlGetRegCode);            
        }
        #endregion

        #region Public Method(s)
        
        /// <summary>
        /// Blocks in ShowDialog until the form closes, then returns what the handlers left in
        /// licKey: the MAC on success, empty after the Close button, or null if the window is
        /// dismissed another way.
        /// </summary>
        internal string GetLicKey()
        {
            ShowDialog();
            return licKey;
        }

        /// <summary>
        /// Re-enables both buttons first so each page starts from the same state, then disables
        /// Prev on the first page and Next on the invalid-code page, which has no further step.
        /// </summary>
        public void ShowPanel(RegPanel panel)
        {
            btnNext.Enabled = true;
            btnPrev.Enabled = true;

            switch (panel)
            {
                case RegPanel.pnlGetRegCode:
                    {
                        SetPanel(grpRegCode);
                        btnPrev.Enabled = false;
                        break;
                    }
                case RegPanel.pnlGetCustInfo:
                    {
                        SetPanel(grpYourDet);
                        break;
                    }
                case RegPanel.pnlInvalid:
                    { 
                        SetInvalidInfo();
                        SetPanel(grpInfo);
                        btnNext.Enabled = false;
                        break;
                    }
            }

            // Stored after the switch, so any value, pnlNone included, changes curPanel even when
            // no page is shown for it.
            curPanel = panel;
        }        

        #endregion

        #region Private Method(s)

        private void SetInvalidInfo()
        {
            lblInfo.Text = "The registration code you typed could not be verified, or is not open.";
            lblInfo.Text += "\n\n";
            lblInfo.Text += "If you bought the software recently, you may have to wait up to 24 hours before your order is activated. Please try again later in case your order is newer than 24 hours.";
            lblInfo.Text += "\n\n";
            lblInfo.Text += "If your order is older and you have re-installed the software/formatted your machine/changed your machine. You will need to get re-authorisation from the customer support department.";
            lblInfo.Text += "\n\n";
            lblInfo.Text += "Contact Customer Support:";
            lblInfo.Text += "\n\n";
            lblInfo.Text += "Email: support@licensing.example";
        }

        /// <summary>
        /// Hides all three pages and clears the error text, then gives the chosen group one shared
        /// position and size, so every page fills the same area wherever the designer placed it.
        /// </summary>
        private void SetPanel(GroupBox group)
        {
            grpInfo.Visible = false;
            grpRegCode.Visible = false;
            grpYourDet.Visible = false;
            lblErr.Text = "";

            group.Location = new Point(135, 6);
            group.Size = new Size(430, 217);
            group.Visible = true;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Restored in the finally block, so the wait cursor clears even when a server call
                // throws.
                Cursor = Cursors.WaitCursor; 
                if (curPanel == RegPanel.pnlGetRegCode)
                {
                    if (ValidateRegCode())
                    {
                        // Any failure reaching the server here keeps the user on the sale-code
                        // page with an inline error instead of the message box used by the outer
                        // WebException handler.
                        try
                        {
                            if (PublicSys.IsSaleOpen(txtRegCode.Text))
                            {
                                ShowPanel(RegPanel.pnlGetCustInfo);
                            }
                            else
                            {
                                ShowPanel(RegPanel.pnlInvalid);
                            }
                        }
                        catch (Exception)
                        {
                            ShowError(btnNext , "Error reaching server!");
                        }                        
                    }
                }
                else if (curPanel == RegPanel.pnlGetCustInfo)
                {
                    if (ValidateCustInfo())
                    {
                        // Gives the MAC address on success or an empty string on failure, so the
                        // empty check below is the only success test.
                        string regMac = RegisterSoftware();
                        if (!string.IsNullOrEmpty(regMac))
                        {
                            // Closing here ends ShowDialog in GetLicKey, which then returns this
                            // value.
                            licKey = regMac;
                            Close();
                        }
                        else
                        {
                            ShowError(btnNext, "Error updating order.");
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // Reached for a WebException outside the inner catch, that is, one thrown while
                // registering from the customer-info page.
                MessageBox.Show(this, ex.Message, "Error occurred", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                Cursor = Cursors.Default;
            }            
        }

        /// <summary>
        /// Only checks that something was typed; whether the code is usable is decided by the
        /// server through IsSaleOpen.
        /// </summary>
        private bool ValidateRegCode()
        {
            if (!string.IsNullOrEmpty(txtRegCode.Text))
                return true;

            ShowError(txtRegCode, "Please type your Order/Registration code.");
            return false;
        }

        /// <summary>
        /// Reads the MAC address of the adapter SysBasic reports and posts it with the sale code,
        /// product code, name and email; on success that MAC becomes the license key.
        /// </summary>
        private string RegisterSoftware()
        {
            string mac = "";
            SecurityLic.Security sec = new SecurityLic.Security(Globals.GoodCode);
            mac = SysBasic.SysBasic.GetNetworkAdapterDetail().MACAddress;
            bool updated = PublicSys.RegisterSoftware(mac, txtRegCode.Text, prodCode, txtName.Text, txtEmail.Text);
            if (updated)
            {
                return mac;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Checks both fields before returning so both get marked in one pass; when both are empty
        /// the shared lblErr ends up with the email message.
        /// </summary>
        private bool ValidateCustInfo()
        {
            bool validates = true;
            if (string.IsNullOrEmpty(txtName.Text))
            {
                ShowError(txtName, "Please type your name.");
                validates = false;
            }

            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                ShowError(txtEmail, "Please type your email address.");
                validates = false;
            }
            return validates;
        }

        /// <summary>
        /// Shows the message in lblErr and as an ErrorProvider mark beside the control, and moves
        /// focus to that control.
        /// </summary>
        private void ShowError(Control control, string error)
        {
            lblErr.Text = error;
            control.Focus();
            lblErr.Visible = true;
            err.SetError(control, error);
        }

        #endregion

        /// <summary>
        /// An empty licKey tells GetLicKey's caller that activation was abandoned.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            licKey = "";
            Close();
        }

        /// <summary>
        /// Both the customer-info page and the invalid-code page lead back to the sale-code page;
        /// Prev is disabled on that first page itself.
        /// </summary>
        private void btnPrev_Click(object sender, EventArgs e)
        {
            if (curPanel == RegPanel.pnlGetCustInfo)
                ShowPanel(RegPanel.pnlGetRegCode);

            if(curPanel == RegPanel.pnlInvalid)
                ShowPanel(RegPanel.pnlGetRegCode);
        }
    }
}
