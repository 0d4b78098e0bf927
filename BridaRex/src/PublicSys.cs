/*
 * Checks and obtains a per-machine license through an HTTP API, keeping a local encrypted file
 * that records the activation. Authenticate compares a fixed password, stores the software name,
 * ID and company name in static fields, and calls IsValid. IsValid asks the server whether the
 * saved license is still valid and, if not, opens the Info wizard, whose steps call IsSaleOpen and
 * RegisterSoftware. RegisterSoftware writes the file that later IsOnlineLicenseValid calls read.
 * The static fields form that file's path, so they need setting before the other calls run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

using Functions;
using SysBasic;
namespace BridaRex
{
    public class PublicSys
    {
        /// <summary>
        /// Set by Authenticate; with CompanyName these name the license file under the user's
        /// application data folder.
        /// </summary>
        internal static string SoftwareName = "";
        internal static string SoftwareID = "";
        internal static string CompanyName = "";
        public const string API_PATH = "http://customerapi.licensing.example/api/";

        /// <summary>
        /// Returns false without touching the static fields when the password differs from
        /// Globals.CodeName.
        /// </summary>
        public bool Authenticate(string pass, string softname, string softID, string companyname)
        {
            if (pass == Globals.CodeName)
            {
                SoftwareName = softname;
                SoftwareID = softID;
                CompanyName = companyname;
                return IsValid();
            }
            return false;
        }

        /// <summary>
        /// True when the server confirms the saved license or the user completes the activation
        /// wizard; leaving the wizard without registering gives false.
        /// </summary>
        public static bool IsValid()
        {
            if (!IsOnlineLicenseValid())
            {
                Info info = new Info(SoftwareID, SoftwareName);
                string licKey = info.GetLicKey();
                if (string.IsNullOrEmpty(licKey)) return false; else return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// After decryption the file holds three newline-separated values, MAC address, sale code
        /// and product code, in the order RegisterSoftware writes them.
        /// </summary>
        public static bool IsOnlineLicenseValid()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filePath = appData + "\\" + CompanyName + "\\" + SoftwareName + "\\" + SoftwareName + ".dat";
            if (!File.Exists(filePath))
            {
                return false;
            }

            string fileContent = File.ReadAllText(filePath);
            SecurityLic.Security security = new SecurityLic.Security(Globals.GoodCode);
            fileContent = security.DecryptData(fileContent);

            string[] datas = fileContent.Split('\n');
            string macaddr = datas[0];
            string salecode = datas[1];
            string prodcode = datas[2];

            string url = API_PATH + "islicensevalid";
            Dictionary<string, string> dataToPost = new Dictionary<string, string>();
            dataToPost.Add("macaddr", macaddr);
            dataToPost.Add("salecode", salecode);
            dataToPost.Add("prodcode", prodcode);
            // The license counts as valid only when the response body is exactly the text true;
            // any other body, such as True, gives false.
            string result = Functions.Functions.HttpWebResponseToString(Functions.Functions.GetWebPageData(url, Functions.Functions.Method.POST, dataToPost, null));
            if (result == "true")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Posts the activation and, only when the server answers true, saves the encrypted license
        /// file, creating its folder when needed; a rejected registration leaves any existing file
        /// as it was.
        /// </summary>
        public static bool RegisterSoftware(string macAddr, string salecode, string prodcode, string custname, string custemail)
        {
            string url = API_PATH + "registersoftware";
            Dictionary<string, string> dataToPost = new Dictionary<string, string>();
            dataToPost.Add("macaddr", macAddr);
            dataToPost.Add("salecode", salecode);
            dataToPost.Add("prodcode", prodcode);
            dataToPost.Add("custname", custname);
            dataToPost.Add("custemail", custemail);
            string result = Functions.Functions.HttpWebResponseToString(Functions.Functions.GetWebPageData(url, Functions.Functions.Method.POST, dataToPost, null));
            if (result == "true")
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string filePath = appData + "\\" + CompanyName + "\\" + SoftwareName + "\\" + SoftwareName + ".dat";
                SecurityLic.Security security = new SecurityLic.Security(Globals.GoodCode);

                // Written in the order IsOnlineLicenseValid splits and reads back.
                string fileContent = macAddr + "\n" + salecode + "\n" + prodcode;
                fileContent = security.EncryptData(fileContent);

                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllText(filePath, fileContent);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Asks the server whether the sale code is open; as with the other calls, only the exact
        /// response true counts.
        /// </summary>
        public static bool IsSaleOpen(string salecode)
        {
            string url = API_PATH + "issaleopen";
            Dictionary<string, string> dataToPost = new Dictionary<string, string>();
            dataToPost.Add("salecode", salecode);
            string result = Functions.Functions.HttpWebResponseToString(Functions.Functions.GetWebPageData(url, Functions.Functions.Method.POST, dataToPost, null));
            if (result == "true")
                return true;
            else
                return false;
        }
    }
}
