/*
 * Runs the licensing calls in turn using the command-line arguments, gathers each result into one
 * text, prints it, and mails it to the address given in the eighth argument.
 */
using System;
using BridaRex;
using Functions;
using LicensingSystem;

namespace Example
{
    /// <summary>
    /// Does a calling program's part: Example.exe ACCESS_CODE SOFTWARE_NAME SOFTWARE_ID COMPANY_NAME
    /// VERSION_MAJOR VERSION_MINOR BUILD_NUMBER MAIL_TO
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Arguments are read by index, so with fewer than eight of them an
            // IndexOutOfRangeException ends the run partway.
            string outcome = "Authenticate: " + new PublicSys().Authenticate(args[0], args[1], args[2], args[3]);

            LicenseFileResult stored = LicenseChecker.IsLicenseInformationStored();
            outcome += "\nIsLicenseInformationStored: FileExist " + stored.FileExist + ", MailId " + stored.MailId + ", LicenseNumber " + stored.LicenseNumber;

            // The stored mail and number are passed on even when FileExist is false, so
            // CheckLicense always runs.
            LicenseCheckResult license = LicenseChecker.CheckLicense(stored.MailId, stored.LicenseNumber);
            outcome += "\nCheckLicense: IsError " + license.IsError + ", " + license.ErrorMessage;

            UpdateCheckResult update = LicenseChecker.CheckUpdate(args[4], args[5], args[6]);
            outcome += "\nCheckUpdate: IsNewVersionAvailable " + update.IsNewVersionAvailable + ", " + update.NewVersionDownloadUrl + " " + update.NewVersionUpdateMessage + update.ErrorMessage;

            Console.WriteLine(outcome);
            // Newlines become <br /> so that the lines stay apart in the HTML body.
            Console.WriteLine("SendMail: " + Email.SendMail(args[7], "Licence check of " + args[1], outcome.Replace("\n", "<br />")));
        }
    }
}
