/*
 * Static run-time values shared across the program; GetApplication passes SageUser and
 * SagePassword to SageConnect.
 */
namespace V1Sage200InvoiceUpload
{
    public static class Params
    {
        public static string iniFile;
        public static string flag;
        public static string ArchUser;
        public static string ArchPass;
        public static string SageUser;
        public static string SagePassword;
    }
}
