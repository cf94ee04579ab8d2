/*
 * Turns a despatch note number into an archive image lookup. DespatchDrillDown queries Sage
 * despatch receipts filtered by that document number and takes the first match. From it, it builds
 * a CommonRoutines.QueryData keyed on the note number, the note's creation date and the customer
 * account of its sales order. That query goes to CommonRoutines.V1ImageDrillDown. The despatch
 * forms in this folder call it with the company code they read when constructed.
 */
using System.Windows.Forms;
using Microsoft.Win32; 

using Sage.Accounting.CSV;
using Sage.Accounting.Stock;
using Sage.Accounting.Setup;
using Sage.Accounting.Reports;
using Sage.Common.Plugin;
using Sage.Accounting.SOP;
using Sage.Accounting.Utilities;
using Sage.Common.Messaging;
using Sage.Accounting.Suspense;
using Sage.Accounting.SOP.Rates;
using Sage.Accounting.Templating;
using Sage.Accounting.DataAccess;
using Sage.Accounting.Common.MediaInfo;
using Sage.Common.Templating.Printing;
using Sage.Common.Templating.Printing.Documents;
using Sage.Common.Amendability;
using Sage.Common.Templating.Messaging;
using Sage.Accounting.Common.Templating;
using Sage.Accounting.SOP.Tracking;
using Sage.Common.Serialization;
using Sage.Common.Modularity;
using Sage.Common.Service;
using Sage.Common.Controls;
using Sage.Common.UI.Windows;
using Sage.Accounting.Common;
using Sage.ObjectStore;
using Sage.Utils.Logic;
using Sage.Common.Tracing;


using V1ScreenMods.Common;


namespace V1ScreenMods.SOP
{
    class Commons
    {

        /// <summary>
        /// NoteNumber is matched against DocumentNo through a Filter; when several receipts match,
        /// only data.First is used.
        /// </summary>
        public static void DespatchDrillDown(string NoteNumber, string Co_Code)
        {
           
            Filter docNumberFilter = new Filter("DocumentNo", NoteNumber);

            SOPDespatchReceipts data = new SOPDespatchReceipts();
            data.Query.Filters.Add(docNumberFilter);
            data.Find();
            SOPDespatchReceipt SOPDespatchReceipt = null;

            // An unmatched number shows a message and returns before any archive lookup, so
            // QryData is never built without a receipt.
            if (data.Count > 0)
            {
                SOPDespatchReceipt = data.First;
            }
            else
            {
                CommonRoutines.DoMessage("Failed to find the despatch note " + NoteNumber, true, true);
                return;
            }

            CommonRoutines.QueryData QryData = new CommonRoutines.QueryData();
            QryData.Co_Code = Co_Code;
            QryData.ArchTable = "DESPATCH_NOTES";
            QryData.Fld1 = "Document_No";
            QryData.Srch1 = NoteNumber;
            // Uses the same dd/MM/yy format string as the order forms use for their DocDate
            // values.
            QryData.DocDate = SOPDespatchReceipt.DateTimeCreated.ToString("dd/MM/yy");
            QryData.Fld2 = "CUSTOMER_NO";
            // The second search field narrows the lookup to the customer, reached through the
            // receipt's SOPOrder and its Customer.
            QryData.Srch2 = SOPDespatchReceipt.SOPOrder.Customer.CustomerAccountNumber;

            CommonRoutines.V1ImageDrillDown(QryData);

        }

    }
}
