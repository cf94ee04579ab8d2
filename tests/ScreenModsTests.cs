/*
 * Runs the screen host example against each amended screen and checks what it printed and what it
 * wrote. Each test builds a fresh ScreenRun from the shipped ini, with optional
 * "[Section]Key=Value" changes, drives one or more host runs in that same folder, and then
 * inspects the printed button lines, the log's archive addresses or the barcode request files.
 * Host runs within one test share the folder's data, so later runs see documents earlier ones
 * saved.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Runs alone: under a loaded machine a new X client sometimes fails to open Xvfb's display.</summary>
    [CollectionDefinition("Screens", DisableParallelization = true)]
    public class ScreensCollection { }

    /// <summary>The screen amendments (003), each created by the host example on its screen (ScreenHost.exe SCREEN STEPS).</summary>
    [Collection("Screens")]
    public class ScreenModsTests
    {
        /// <summary>
        /// Login-and-search prefix of the archive web-query address; tests append the document type
        /// and criteria, and Logged matches by substring, so an expected tail ending in "&amp;"
        /// also accepts further criteria.
        /// </summary>
        const string Search = "http://localhost/DbWebQ/DbWebQ.dll?DbQCMD=LOGIN&DbQUser=v1user&DbQPass=*****&DbQCMDNext=SEARCH&DOCID=";

        /// <summary>"+" for each V1 button enabled, "-" disabled, per state the host printed.</summary>
        static string Enabled(string output)
        {
            // Each "buttons:" line becomes one word with a sign per V1-named button, so non-V1
            // buttons such as saveButton drop out; e.g. "buttons: saveButton[Save]
            // V1ViewButton[View Image] V1BarcodeButton[Print Barcode](disabled)" gives "+-".
            return string.Join(" ", output.Split('\n').Where(l => l.StartsWith("buttons:"))
                .Select(l => string.Concat(Regex.Matches(l, @"V1\w+\[[^\]]*\](\(disabled\))?").Cast<Match>().Select(b => b.Groups[1].Success ? "-" : "+"))));
        }

        /// <summary>
        /// Last throws when no "buttons:" line was printed, failing the test; Trim drops a trailing
        /// carriage return so the comparison holds with either line ending.
        /// </summary>
        static string LastButtons(string output) { return output.Split('\n').Last(l => l.StartsWith("buttons:")).Trim(); }

        /// <summary>
        /// The steps pick a row or tab before clicking; without a row step the screen's first row
        /// is used.
        /// </summary>
        [Theory] // job 1: the view button with the ini's text, and the archive address of the row chosen (or the first)
        [InlineData("PLTransactionEnq row postedTransGrid 0", "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=1001&S1F=CO_CODE&S1O=EQ&S1V=1")]
        [InlineData("PLTransactionEnq row postedTransGrid 0 tab transactionTabControl 1", "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=801&")]
        [InlineData("NominalTransactionEnq row currenttransactionsList 1", "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=1002&")]
        [InlineData("NominalTransactionEnq row historicaltransactionsList 0", "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=801&")]
        [InlineData("SupplierEnq", "SUPPLIER_DOCUMENTS&S0F=SUPPLIER_CODE&S0O=EQ&S0V=CHR001&")]
        [InlineData("SupplierMaint", "SUPPLIER_DOCUMENTS&S0F=SUPPLIER_CODE&S0O=EQ&S0V=CHR001&")]
        [InlineData("CustomerEnq", "CUSTOMER_DOCUMENTS&S0F=Customer_Code&S0O=EQ&S0V=ABS001&")]
        [InlineData("CustomerMaint", "CUSTOMER_DOCUMENTS&S0F=Customer_Code&S0O=EQ&S0V=ABS001&")]
        [InlineData("PopOrderDetails", "PURCHASE_ORDERS&S0F=DOCUMENT_NO&S0O=EQ&S0V=0000000001&")]
        [InlineData("AmendPurchaseOrderDetails", "PURCHASE_ORDERS&S0F=DOCUMENT_NO&S0O=EQ&S0V=0000000001&")]
        [InlineData("ViewPurchaseOrder row list 1", "PURCHASE_ORDERS&S0F=DOCUMENT_NO&S0O=EQ&S0V=0000000002&")]
        [InlineData("ViewPurchaseOrder tab tabControl 1", "PURCHASE_ORDERS&S0F=DOCUMENT_NO&S0O=EQ&S0V=0000000900&")]
        [InlineData("PopHistoryTrans", "PURCHASE_INVOICES&S0F=Document_No&S0O=EQ&S0V=INV-300&S1F=CO_CODE&S1O=EQ&S1V=1&S2F=SUPPLIER&S2O=EQ&S2V=CHR001")]
        [InlineData("AmendGoodsReceived row grid 1", "GOODS_RECEIVED_NOTES&S0F=GRN_NO&S0O=EQ&S0V=0000000002&")]
        [InlineData("DeliveryDespatchHistory", "GOODS_RECEIVED_NOTES&S0F=GRN_NO&S0O=EQ&S0V=0000000001&")]
        [InlineData("SOPAmendOrderDetails", "Sales_Orders&S0F=Document_No&S0O=EQ&S0V=0000000001&")]
        [InlineData("SOPViewOrderDetails", "Sales_Orders&S0F=Document_No&S0O=EQ&S0V=0000000001&")]
        [InlineData("SOPAmendReturnDetails", "Sales_Orders&S0F=Document_No&S0O=EQ&S0V=0000000003&")]
        [InlineData("SOPDespatchHistory", "DESPATCH_NOTES&S0F=Document_No&S0O=EQ&S0V=0000000001&S1F=CO_CODE&S1O=EQ&S1V=1&S2F=CUSTOMER_NO&S2O=EQ&S2V=ABS001")]
        [InlineData("SOPAmendDespatch", "DESPATCH_NOTES&S0F=Document_No&S0O=EQ&S0V=0000000001&")]
        [InlineData("SOPAmendDespatchHistory", "DESPATCH_NOTES&S0F=Document_No&S0O=EQ&S0V=0000000001&")]
        [InlineData("SalesTransactionEnq row postedTransGrid 1", "SALES_INVOICES&S0F=INVOICE_NO&S0O=EQ&S0V=SC-0012&")]
        [InlineData("PCCostTransEnquiry", "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=1001&")]
        [InlineData("PCRevTransEnquiry row transactionEnquiryResultList 0", "SALES_INVOICES&S0F=URN&S0O=EQ&S0V=901&")]
        public void ViewButtonBuildsTheArchiveAddress(string screen, string address)
        {
            using (var run = new ScreenRun())
            {
                // Checks the label comes from the ini before checking the address the click
                // logged.
                Assert.Matches(@"V1ViewButton\[View (Image|Documents)\]", run.Host(screen + " click V1ViewButton"));
                run.Logged(Search + address);
            }
        }

        /// <summary>
        /// Five words, one per printed button state, two signs each for the two V1 buttons in
        /// printed order; with switching off or an archive tool path that does not exist, the first
        /// four states have both enabled.
        /// </summary>
        [Theory] // job 2 and ButtonOn's answers: on opening, then rows 1001 (scanned), 1002, credit note 904 (not scanned), payment 905
        [InlineData("", "+- +- -+ -+ --")]
        [InlineData("[DbArchive]SwitchButton=N", "++ ++ ++ ++ --")]
        [InlineData("[DbArchive]DbCsQuery=/nowhere/DbCsQuery.exe", "++ ++ ++ ++ --")]
        public void TransactionEnquiryButtonsFollowTheArchive(string change, string states)
        {
            // All four rows are chosen in one host run, so the states follow one another in a
            // single output.
            using (var run = new ScreenRun(change))
                Assert.Equal(states, Enabled(run.Host("PLTransactionEnq row postedTransGrid 0 row postedTransGrid 1 row postedTransGrid 2 row postedTransGrid 3")));
        }

        /// <summary>
        /// Saves in an earlier run advance the numbers later runs get, e.g. saving a purchase order
        /// first moves the goods received note to 0000000004.
        /// </summary>
        [Theory] // job 3: each place that prints a barcode request (runs separated by |)
        [InlineData("AddPurchaseOrder save", "Purchase_Orders", "0000000003")]
        [InlineData("AddPurchaseOrder save|POPGRN save", "GRNs", "0000000004")]
        [InlineData("PurchaseInvoice save", "Purchase_Invoices", "1004")]
        [InlineData("PurchaseCreditNote click saveRetainButton", "Purchase_Invoices", "1004")]
        [InlineData("BatchPurchaseInvoice save", "Purchase_Invoice", "1004")]
        [InlineData("BatchPurchaseCreditNote click saveRetainButton", "Purchase_Invoice", "1004")]
        [InlineData("PurchaseBatchTransactionManager save", "Purchase_Invoices", "1005")]
        [InlineData("SOPEnterNewOrderFull save", "Sales_Orders", "0000000004")]
        [InlineData("SOPEnterNewOrderRapid save save", "Sales_Orders", "0000000005")]
        [InlineData("SOPConfirmDespatch save", "Despatch_Notes", "0000000002")]
        [InlineData("PLTransactionEnq row postedTransGrid 1 click V1BarcodeButton", "Purchase_Invoices", "1002")]
        [InlineData("PLTransactionEnq tab transactionTabControl 1 row historicalTransList 0 click V1BarcodeButton", "Purchase_Invoices", "801")]
        [InlineData("SOPAmendOrderDetails click V1BarcodeButton", "Sales_Orders", "0000000001")]
        [InlineData("SOPDespatchHistory click V1BarcodeButton", "Despatch_Notes", "0000000001")]
        public void BarcodeRequestIsWritten(string runs, string type, string number)
        {
            using (var run = new ScreenRun())
            {
                // Runs share the folder, so each sees the data the one before saved.
                foreach (string r in runs.Split('|')) run.Host(r);
                // Barcode gives null when no request file exists under that type and number, which
                // makes the following Take fail.
                string[] lines = run.Barcode(type, number);
                // Only the first four lines are pinned: type, number, "1" and the company data
                // file's full path.
                Assert.Equal(new[] { type, number, "1", Path.Combine(run.Data, "company1.xml") }, lines.Take(4));
            }
        }

        [Fact] // a view button with no right row to open says so
        public void ViewButtonSaysWhatIsMissing()
        {
            using (var run = new ScreenRun())
            {
                // Row 1 is chosen then selected before the click, and the screen refuses it with
                // this message.
                Assert.Contains("message: Please select an Invoice or Credit Note in the Grid", run.Host("SalesTransactionEnq row postedTransGrid 1 select click V1ViewButton"));
                string company = Path.Combine(run.Data, "company1.xml");
                // Singleline lets the pattern span lines, so the whole archived orders element
                // goes and the tab has no order to open.
                File.WriteAllText(company, Regex.Replace(File.ReadAllText(company), "<ArchivedPOPOrders>.*</ArchivedPOPOrders>", "", RegexOptions.Singleline));
                Assert.Contains("message: No purchase order selected", run.Host("ViewPurchaseOrder tab tabControl 1 click V1ViewButton"));
            }
        }

        [Fact] // job 4, and the ini file missing
        public void CompanyDetailsTellsWhereTheIniIs()
        {
            using (var run = new ScreenRun())
            {
                // ScreenRun points CommonProgramFiles into the test folder; the screen prints the
                // path with a backslash joiner, so it is built the same way here.
                string path = run.Env["CommonProgramFiles"] + @"\ElviRa\Sage200ini.ini";
                Assert.Contains("message: Ini file exists " + path, run.Host("CompanyDetails click FindV1Button"));
                // With the ini gone, the same click must report it as not found.
                File.Delete(run.Ini);
                Assert.Contains("message: JALVERIA Ini file " + path + " not found", run.Host("CompanyDetails click FindV1Button"));
            }
        }

        [Fact] // job 5
        public void StockScreensShowTheirMessagesAndPJTest()
        {
            using (var run = new ScreenRun())
            {
                // Selecting the balances screen alone must show its message.
                Assert.Contains("message: Hello", run.Host("ViewItemBalancesForm select"));
                string details = run.Host("ViewItemDetails click V1ViewButton");
                Assert.Contains("message: Here we are", details);
                // The stock details view button carries the PJTest label, and the click still
                // reaches its handler.
                Assert.Contains("V1ViewButton[PJTest]", details);
                Assert.Contains("message: Clicked", details);
            }
        }

        /// <summary>
        /// Each case turns one switch off and expects the final printed buttons to hold only the
        /// screen's own, plus any V1 button another switch still adds.
        /// </summary>
        [Theory] // job 6: switched off, the screen keeps its own buttons and prints nothing
        [InlineData("[General]DbArchiveInstalled=N", "PLTransactionEnq select", "saveButton[Save]")]
        [InlineData("[General]BarcodingInstalled=N", "PLTransactionEnq select", "saveButton[Save] V1ViewButton[View Image]")]
        [InlineData("[DrillDownFormButtons]SupplierEnqMisc=N", "SupplierEnq select", "saveButton[Save]")]
        [InlineData("[DrillDownFormButtons]AmendGRN=N", "AmendGoodsReceived select", "saveButton[Save]")]
        [InlineData("[General]DbArchiveInstalled=N", "SOPDespatchHistory select", "saveButton[Save] V1BarcodeButton[Print Barcode]")]
        [InlineData("[General]DbArchiveInstalled=N", "ViewItemDetails select", "saveButton[Save]")]
        [InlineData("[General]CoDetailsButton=N", "CompanyDetails select", "saveButton[Save]")]
        [InlineData("[General]BarcodingInstalled=N", "SOPEnterNewOrderFull save", "saveButton[Save]")]
        [InlineData("[BarcodeonSave]PurchaseInvoiceEntry=N", "PurchaseInvoice save", "saveButton[Save] saveRetainButton[Save and retain]")]
        [InlineData("[BarcodeonSave]DespatchNote=N", "SOPConfirmDespatch save", "saveButton[Save]")]
        [InlineData("[BarcodeonSave]PurchaseBatchCommit=N", "PurchaseBatchTransactionManager save", "saveButton[Save]")]
        public void SwitchedOffScreensAreLeftAlone(string change, string steps, string buttons)
        {
            using (var run = new ScreenRun(change))
            {
                // Only the last state printed is compared, after all steps have run.
                Assert.Equal("buttons: " + buttons, LastButtons(run.Host(steps)));
                // No request file may appear in any type folder, which counts as printing nothing.
                Assert.Empty(Directory.GetFiles(run.Barcodes, "*", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// Each expected text ends in ".", so a match proves the address ends exactly there and no
        /// further criterion follows.
        /// </summary>
        [Theory] // the UseURL forms and the optional search criteria (each logged line ends in ".")
        [InlineData("[DbArchive]UseURL=DbWebQURL", Search + "PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=1001&S1F=CO_CODE&S1O=EQ&S1V=1.")]
        [InlineData("[DbArchive]UseURL=drilldownerp", "http://localhost/DbWebQ/DrillDownErp.dll?DbQCMD=LOGIN&DbQUser=v1user&DbQPass=*****&DbQCMDNext=SEARCH&DOCID=PURCHASE_INVOICES&S0F=URN&S0O=EQ&S0V=1001&S1F=CO_CODE&S1O=EQ&S1V=1.")]
        [InlineData("[DbArchive]UseURL=", "http://localhost/RetrieveERP/AS/PURCHASE_INVOICES/CO_CODE%7C%7C~~%7C%7Cequals%7C%7C~~%7C%7C1/URN%7C%7C~~%7C%7Cequals%7C%7C~~%7C%7C1001.")]
        [InlineData("[DbArchive]UseURL= [DbArchive]CompanyCode=", "http://localhost/RetrieveERP/AS/PURCHASE_INVOICES/URN%7C%7C~~%7C%7Cequals%7C%7C~~%7C%7C1001.")]
        [InlineData("[DbArchive]CompanyName=CO_NAME [DbArchive]DocDate=DOC_DATE", "&S1F=CO_CODE&S1O=EQ&S1V=1&S2F=CO_NAME&S2O=EQ&S2V=Sample+Trading+Ltd&S3F=DOC_DATE&S3O=EQ&S3V=02%2F11%2F26.")]
        [InlineData("[DbArchive]Archive_Tag=REFERENCE [DbArchive]Sage_Field=Reference", "&S0F=REFERENCE&S0O=EQ&S0V=INV-501&")]
        public void AddressTakesTheIniForm(string changes, string address)
        {
            // Changes are split on spaces, so "[DbArchive]UseURL=" with nothing after "=" sets
            // that key to empty.
            using (var run = new ScreenRun(changes.Split(' ')))
            {
                // No row step, so the first row's address is logged.
                run.Host("PLTransactionEnq click V1ViewButton");
                run.Logged(address);
            }
        }
    }
}
