/*
 * Holds the Sage 200 Application shared by all Sage200 methods; it is null until logon.
 */
using Sage.Accounting;

namespace V1Sage200InvoiceUpload
{
    public static class SageApp
    {
        public static Sage.Accounting.Application Sage200App = null;
    }
}
