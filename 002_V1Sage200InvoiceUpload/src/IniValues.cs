/*
 * Process-wide settings held as public static fields and shared by any code in the program.
 * Sage200 reads LogLevel, which it passes along whenever it formats a caught exception for the
 * log.
 */
namespace V1Sage200InvoiceUpload
{
    public static class IniValues
    {
        public static int portNo;
        public static string ArchReadPort;
        public static string ArchWritePort;
        public static string ArchTable;
        public static string ArchServer;
        public static string DbCsQuery;
        public static string LogFile;
        public static string WatchPath;
        public static string Processed;
        public static string Failed;
        public static string V1Folder;
        public static string QueryFlag;
        public static string LogLevel;
        public static string Nominals;

    }
}
