/*
 * Manages one shared Sage 200 session stored in SageApp.Sage200App and looks up a supplier's
 * posted invoices. GetApplication logs on through SageConnect only when no session is stored, so
 * it must run before CompanyConnect and alreadyPosted use the application. SageLogout disconnects
 * whatever session is stored. Errors in these methods are logged instead of thrown, so callers
 * must check for a null application or an unset ActiveCompany.
 */
using System;
using Sage.Accounting;
using V1Sage200InvoiceUpload.Feedback;

namespace V1Sage200InvoiceUpload.Sage200
{
    public class Sage200
    {
        public static void GetApplication()
        {
            // This value is replaced straight away by a null check on the stored session.
            bool connected = Sage.Accounting.Application.IsConnected;
            try
            {
                connected = SageApp.Sage200App != null;
                Console.WriteLine("Connected to Sage = " + connected.ToString());
                if (!connected)
                {
                    Log.LogMessage("Not Connected.Logging onto Sage");
                    // SageConnect returns null on failure, so the next call tries to log on again.
                    SageApp.Sage200App = SageConnect(Params.SageUser, Params.SagePassword);
                }
            }

            catch (Sage.MMS.SAA.Client.InvalidSessionException ise)
            {
                Log.LogMessage("Session is disconnected.");
                connected = false;
            }
            catch (Sage.ObjectStore.DatabaseException dbex)
            {
                Log.LogMessage("Database Exception 2. Sql server may have been restarted");
                connected = false;
            }
            catch (Exception ex)
            {
                // Any other error is formatted at the configured log level and swallowed.
                Log.LogMessage(Log.ExceptionToString(ex, IniValues.LogLevel));
            }

            
        }

        /// <summary>
        /// Returns a connected Application, or null after logging the message and any inner
        /// exception.
        /// </summary>
        public static Application SageConnect(string userName, string Password)
        {
            Sage.Accounting.Application app = new Sage.Accounting.Application();

            try
            {
                app.Connect();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Logging in exception");
                Log.LogMessage("Sage 200 login failed :" + ex.Message + " :" + (ex.InnerException != null ? ex.InnerException.ToString() : string.Empty));
                return null;
            }
            return app;
        }

        public static void CompanyConnect(Application application, int CoId)
        {
            // Every company is visited, so if several share the Number, the last one wins.
            int lastIndex = application.Companies.Count;
            // Cleared first so a failed search leaves null instead of the previous company.
            application.ActiveCompany = null;

            try
            {
                for (int i = 0; i < lastIndex; i++) //find company
                {
                    if (application.Companies[i].Number == (CoId))
                    {
                        application.ActiveCompany = application.Companies[i];
                    }
                }
                if (application.ActiveCompany == null)
                {
                    // Thrown only to reach the catch below, so the caller sees no exception.
                    throw new Exception("Failed to connect to Company " + CoId.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage(Log.ExceptionToString(ex, IniValues.LogLevel)); //failed to connect to company
            }
        }

        public static void SageLogout()
        {
            // The field is not reset after Disconnect.
            if(SageApp.Sage200App != null)
            {
                Log.LogMessage("-----------------------------------------------------Disconnecting from Sage 200");
                SageApp.Sage200App.Disconnect();
            }
            else
            {
                Log.LogMessage("-----------------------------------------------------Not Connected to Sage 200. No need to disconnect");
            }
        }

        public static class Sage200Check
        {
            /// <summary>
            /// Filters the supplier's posted entries on entry type 4, invoice number, gross value
            /// and date, then returns First.
            /// </summary>
            public static Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntry alreadyPosted(Sage.Accounting.PurchaseLedger.Supplier Supplier, string InvNumber, decimal GrossAmount, string InvDate)
            {
                Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntries e = (Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntries)Supplier.SupplierAccount.PostedEntries;
                string DateFormat = "en-GB";
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(DateFormat);
                e.Query.Filters.Add(new Sage.ObjectStore.Filter("EntryType", 4L));
                e.Query.Filters.Add(new Sage.ObjectStore.Filter("InstrumentNo", InvNumber));
                e.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentGrossValue", GrossAmount));
                // Parsed as en-GB, so the day comes before the month; an unparseable string throws
                // out of this method.
                System.DateTime invoiceDate = Convert.ToDateTime(InvDate, culture);
                e.Query.Filters.Add(new Sage.ObjectStore.Filter("InstrumentDate", invoiceDate));
                e.Find();
                return e.First;
            }
        }
    }
}
