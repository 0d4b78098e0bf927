/*
 * Holds the fixed password Authenticate checks and the license-file cipher key.
 */
namespace BridaRex
{
    class Globals
    {
        public static string CodeName
        {
            get { return "<ACCESS_CODE>";}
        }

        public static string GoodCode
        {
            get { return "<LICENSE_ENCRYPTION_KEY>"; }
        }
    }
}
