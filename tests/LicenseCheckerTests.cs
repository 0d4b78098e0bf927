/*
 * Checks LicenseChecker against the licensing server, whose log StandIns reads. Through
 * StandIns.Through, it also checks single replies that the tests supply.
 */
using System;
using System.IO;
using LicensingSystem;
using Xunit;

namespace Tests
{
    public class LicenseCheckerTests
    {
        [Fact]
        public void CreateLicenseFileStoresTheMailAndThisMachinesLicenseNumber()
        {
            // The file is deleted first, so that the first IsLicenseInformationStored call finds
            // no file.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProductName, Constants.LicenseFileName);
            File.Delete(file);
            LicenseFileResult none = LicenseChecker.IsLicenseInformationStored();
            Assert.False(none.FileExist);
            // Even with no file, a licence number is expected: six groups of four uppercase hex
            // digits joined by hyphens.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){5}$", none.LicenseNumber);

            Assert.True(LicenseChecker.CreateLicenseFile("user@mail.example"));

            LicenseFileResult stored = LicenseChecker.IsLicenseInformationStored();
            Assert.True(stored.FileExist);
            Assert.Equal("user@mail.example", stored.MailId);
            // The number is the same before and after the file exists, so creating the file does
            // not change it.
            Assert.Equal(none.LicenseNumber, stored.LicenseNumber);
        }

        [Fact]
        public void CheckLicenseOfAnUnregisteredUserIsRefused()
        {
            LicenseCheckResult result = LicenseChecker.CheckLicense("user@mail.example", "1234-ABCD");
            Assert.True(result.IsError);
            Assert.Equal(Constants.UserNotExistMessage, result.ErrorMessage);
            // The log's last line shows the body that was posted, with its fields in single
            // quotes.
            Assert.Contains("'mailId': 'user@mail.example', 'licenseNumber': '1234-ABCD'", StandIns.LastRequest());
        }

        /// <summary>
        /// Each reply is a set of lines. Three lines map to UserExpired or LicenseExceeded, and two
        /// lines to incomplete results. With null, nothing listens, and the result is
        /// WebMethodInaccessible with IsError false.
        /// </summary>
        [Theory]
        [InlineData("true\ntrue\ntrue\n", true, Constants.UserExpired)]
        [InlineData("true\nfalse\nfalse\n", true, Constants.LicenseExceeded)]
        [InlineData("true\ntrue\n", true, Constants.WebMethodIncompleteResults)]
        [InlineData(null, false, Constants.WebMethodInaccessible)]
        public void CheckLicenseReportsEachReplyOfTheServer(string reply, bool isError, string message)
        {
            LicenseCheckResult result = StandIns.Through(reply, () => LicenseChecker.CheckLicense("user@mail.example", "1234-ABCD"));
            Assert.Equal(isError, result.IsError);
            Assert.Equal(message, result.ErrorMessage);
        }

        [Fact]
        public void CheckUpdateOffersOnlyANewerVersion()
        {
            // Version 2.0.9 is older than 2.1.0, so it is offered the update. The equal version
            // 2.1.0 is not offered it, and the newer 3.0.0 is neither offered it nor given an
            // error.
            UpdateCheckResult older = LicenseChecker.CheckUpdate("2", "0", "9");
            Assert.True(older.IsNewVersionAvailable);
            Assert.Equal("http://licensing.example/download/2.1.0", older.NewVersionDownloadUrl);
            Assert.Equal("Version 2.1.0 is available.", older.NewVersionUpdateMessage);

            Assert.False(LicenseChecker.CheckUpdate("2", "1", "0").IsNewVersionAvailable);
            UpdateCheckResult newer = LicenseChecker.CheckUpdate("3", "0", "0");
            Assert.False(newer.IsNewVersionAvailable);
            Assert.False(newer.IsError);

            // With an unreachable server, the error message is set but no update is reported.
            UpdateCheckResult unreachable = StandIns.Through(null, () => LicenseChecker.CheckUpdate("2", "0", "9"));
            Assert.Equal(Constants.WebMethodInaccessible, unreachable.ErrorMessage);
            Assert.False(unreachable.IsNewVersionAvailable);
        }
    }
}
