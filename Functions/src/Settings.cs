/*
 * Reads each mail setting from the appSettings section of the application configuration on every
 * access, with nothing cached. A key that is absent there yields null.
 */
using System.Configuration;

namespace Functions
{
    public static class Settings
    {
        public static string EmailWebsite
        {
            get { return ConfigurationManager.AppSettings["EmailWebsite"]; }
        }

        public static string MailSMTP
        {
            get { return ConfigurationManager.AppSettings["MailSMTP"]; }
        }

        public static string MailLogin
        {
            get { return ConfigurationManager.AppSettings["MailLogin"]; }
        }

        public static string MailPass
        {
            get { return ConfigurationManager.AppSettings["MailPass"]; }
        }
    }
}
