/*
 * Holds the product folder and license file names, the messages that LicenseChecker copies into
 * its result structs, and the address of the one remote service used for both license and update
 * checks.
 */
namespace LicensingSystem
{
    public class Constants
    {
        public const string ProductName = "SomeProduct";
        public const string LicenseFileName = "License.lic";

        public const string UserNotExistMessage = "User Does not exist in the Registration Database.";
        public const string UserExpired = "Your account has been Expired.";
        public const string LicenseExceeded = "Total number of Licenses Exceeded.";
        /// <summary>
        /// Returned as ErrorMessage even when IsError is false, so a message is present on success
        /// too.
        /// </summary>
        public const string LicenseValid = "License Valid";

        public const string WebMethodInaccessible = "Web Method is not accessible. Cannot connect to the Licensing Service.";
        public const string WebMethodIncompleteResults = "There is some error in Web Service and not all results were returned.";

        public const string PhpWebMethodUrl = "http://licensing.example/remoteChecker.php";
    }
}
