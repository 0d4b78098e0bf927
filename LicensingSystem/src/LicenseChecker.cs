/*
 * Derives a machine key from the C: volume serial number, keeps it with a mail id in a two-line
 * file under the common application data folder, and asks a remote HTTP endpoint whether that pair
 * is licensed or whether a newer build exists. CreateLicenseFile writes the file and
 * IsLicenseInformationStored reads it back, and both get the key from GetLicenseNumber.
 * CheckLicense and CheckUpdate call the same URL with different query parameters and expect
 * exactly three lines back. Failures inside their try blocks are swallowed and show up only in the
 * fields of the returned struct.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.IO;
using System.Net;

namespace LicensingSystem
{
    public class LicenseChecker
    {
        /// <summary>
        /// Starts from the freshly computed key with FileExist false, and replaces the mail id and
        /// key only when the file holds exactly two lines; a missing product folder is created and
        /// no file is looked for, so that call reports no file.
        /// </summary>
        public static LicenseFileResult IsLicenseInformationStored()
        {
            LicenseFileResult r = new LicenseFileResult();

            r.LicenseNumber = LicenseChecker.GetLicenseNumber();
            r.FileExist = false;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProductName);
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                else
                {
                    path = Path.Combine(path, Constants.LicenseFileName);
                    if (File.Exists(path))
                    {
                        string[] fileContents = File.ReadAllLines(path);
                        // The two AppendLine calls in CreateLicenseFile leave a trailing newline,
                        // which ReadAllLines does not turn into a third empty line, so a file
                        // written there yields exactly 2.
                        if (fileContents.Length == 2)
                        {
                            r.FileExist = true;
                            r.MailId = fileContents[0];
                            r.LicenseNumber = fileContents[1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Do Nothing
            }
            
            // An IO or access error leaves r as it was, so the caller still gets this machine's
            // computed key.
            return r;
        }

        /// <summary>
        /// Replaces any existing file with the mail id on the first line and the current machine
        /// key on the second; returns false if any step throws.
        /// </summary>
        public static bool CreateLicenseFile(string mailId)
        {
            bool success = false;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProductName);
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                path = Path.Combine(path, Constants.LicenseFileName);
                if (File.Exists(path))
                    File.Delete(path);

                File.WriteAllText(path, new StringBuilder().AppendLine(mailId).AppendLine(GetLicenseNumber()).ToString());
                success = true;
            }
            catch (Exception ex)
            {
                //Do Nothing
            }
            return success;
        }

        /// <summary>
        /// Hashes the C: volume serial with MD5 and formats the first 24 hex digits as six
        /// dash-separated groups of four uppercase characters.
        /// </summary>
        private static string GetLicenseNumber()
        {
            // Hashed instead when the WMI query for the drive fails, so every machine where it
            // fails gets the same key.
            string volumeSerial = "1234ABCD";
            try
            {
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
                disk.Get();
                volumeSerial = disk["VolumeSerialNumber"].ToString();
                disk.Dispose();
            }
            catch (Exception ex)
            {
                //Do Nothing
            }

            MD5 md5 = new MD5CryptoServiceProvider();
            // The serial string is hashed as ASCII bytes, so the same serial gives the same key on
            // every run.
            byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(volumeSerial));

            //get hash result after compute it
            volumeSerial = string.Empty;

            // The 16 MD5 bytes become 32 lowercase hex characters.
            for (int i = 0; i < hash.Length; i++)
            {
                //change it into 2 hexadecimal digits
                //for each byte
                volumeSerial += hash[i].ToString("X2").ToLower();
            }

            // With 32 characters PadRight does nothing and Substring keeps the first 24, dropping
            // the last 4 hash bytes.
            volumeSerial = volumeSerial.PadRight(24, '0').Substring(0, 24);

            string key = volumeSerial[0].ToString();
            // Adds a dash before indices 4, 8, 12, 16 and 20, so 24 digits give 29 characters,
            // e.g. 0123456789abcdef01234567 becomes 0123-4567-89AB-CDEF-0123-4567 after ToUpper.
            for (int i = 1; i < volumeSerial.Length; i++)
            {
                if (i % 4 == 0)
                    key += "-";
                key += volumeSerial[i].ToString();
            }
            return key.ToUpper();
        }

        /// <summary>
        /// Sends the mail id and key to the service and maps its three-line reply to one of the
        /// Constants messages.
        /// </summary>
        public static LicenseCheckResult CheckLicense(string mailId, string licenseNumber)
        {
            LicenseCheckResult result = new LicenseCheckResult();
            try
            {
                // Both values are URL-escaped, and a null becomes an empty parameter.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Constants.PhpWebMethodUrl + "?mailId=" + Uri.EscapeDataString(mailId ?? string.Empty) + "&licenseNumber=" + Uri.EscapeDataString(licenseNumber ?? string.Empty)));
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream());
                List<string> contendList = new List<string>();

                // A trailing newline after the last line adds no extra entry, so a reply of three
                // terminated lines counts as 3.
                while (!sr.EndOfStream)
                {
                    contendList.Add(sr.ReadLine());
                }
                response.Close();
                // Any other line count, including an empty reply, is reported as an error with the
                // incomplete-results message.
                if (contendList.Count == 3)
                {
                    if (!Convert.ToBoolean(contendList[0]))
                    {
                        result.IsError = true;
                        result.ErrorMessage = Constants.UserNotExistMessage;
                    }
                    else if (Convert.ToBoolean(contendList[0]) && !Convert.ToBoolean(contendList[2]))
                    {
                        result.IsError = true;
                        result.ErrorMessage = Constants.LicenseExceeded;
                    }
                    else if (Convert.ToBoolean(contendList[0]) && Convert.ToBoolean(contendList[2]) && Convert.ToBoolean(contendList[1]))
                    {
                        result.IsError = true;
                        result.ErrorMessage = Constants.UserExpired;
                    }
                    else
                    {
                        result.IsError = false;
                        result.ErrorMessage = Constants.LicenseValid;
                    }
                }
                else
                {
                    result.IsError = true;
                    result.ErrorMessage = Constants.WebMethodIncompleteResults;
                }
            }
            catch (Exception ex)
            {
                // Network, HTTP status and parse failures all end here with IsError false, so
                // callers must compare ErrorMessage to tell this apart from LicenseValid.
                result.IsError = false;
                result.ErrorMessage = Constants.WebMethodInaccessible;
            }

            return result;
        }

        
        /// <summary>
        /// Queries the same endpoint with the three version parts, which are appended to the query
        /// as given, without escaping.
        /// </summary>
        public static UpdateCheckResult CheckUpdate(string versionMajor, string versionMinor, string buildNumber)
        {
            UpdateCheckResult result = new UpdateCheckResult();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Constants.PhpWebMethodUrl +
                    "?versionMajor=" + versionMajor + "&versionMinor=" + versionMinor + "&buildNumber=" + buildNumber));
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream());
                List<string> contendList = new List<string>();

                while (!sr.EndOfStream)
                {
                    contendList.Add(sr.ReadLine());
                }
                response.Close();
                if (contendList.Count == 3)
                {
                    if (Convert.ToBoolean(contendList[0]))
                    {
                        result.IsError = false;
                        result.ErrorMessage = string.Empty;
                        result.IsNewVersionAvailable = true;
                        result.NewVersionDownloadUrl = contendList[1];
                        result.NewVersionUpdateMessage = contendList[2];
                    }
                    else
                    {
                        result.IsError = false;
                        result.ErrorMessage = string.Empty;
                        result.IsNewVersionAvailable = false;
                        result.NewVersionDownloadUrl = string.Empty;
                        result.NewVersionUpdateMessage = string.Empty;
                    }
                }
                else
                {
                    result.IsError = true;
                    result.ErrorMessage = Constants.WebMethodIncompleteResults;
                    result.IsNewVersionAvailable = false;
                    result.NewVersionDownloadUrl = string.Empty;
                    result.NewVersionUpdateMessage = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // As in CheckLicense, an exception leaves IsError false and is signalled only
                // through ErrorMessage.
                result.IsError = false;
                result.ErrorMessage = Constants.WebMethodInaccessible;
                result.IsNewVersionAvailable = false;
                result.NewVersionDownloadUrl = string.Empty;
                result.NewVersionUpdateMessage = string.Empty;
            }

            return result;
        }
    }


    /// <summary>
    /// ErrorMessage carries a Constants message in every outcome of CheckLicense.
    /// </summary>
    public struct LicenseCheckResult
    {
        public bool IsError;
        public string ErrorMessage;
    }

    /// <summary>
    /// FileExist true means the file had exactly two lines; when false, LicenseNumber still holds
    /// the key computed for this machine and MailId stays null.
    /// </summary>
    public struct LicenseFileResult
    {
        public bool FileExist;
        public string MailId;
        public string LicenseNumber;
    }

    /// <summary>
    /// Each path of CheckUpdate sets all five fields; when no update is offered the URL and message
    /// are empty strings.
    /// </summary>
    public struct UpdateCheckResult
    {
        public bool IsError;
        public string ErrorMessage;
        public bool IsNewVersionAvailable;
        public string NewVersionDownloadUrl;
        public string NewVersionUpdateMessage;
    }
}
