/*
 * Posts order-matched purchase documents through the upload, on fresh data for each test, and
 * checks the company file, the archive and the output. Variants of examples/pop-invoice.xml come
 * from from/to text swaps, so each swap array holds whole pairs. Some tests first switch the
 * company to order-line matching. One test creates sample orders to match against, and one runs
 * the service on a watch folder.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Order-matched invoices and credit notes, and the sample purchase orders, of the upload (002).</summary>
    public class PopTests
    {
        // swaps that turn examples/pop-invoice.xml into other documents
        static readonly string[] CableLineLeftOut = { "<TranLine><DelNoteNo>DN-1</DelNoteNo><GRN>0000000002</GRN>", "<!--", "<ItemTotalQty>5</ItemTotalQty></TranLine>", "-->" };
        /// <summary>
        /// Moves the GRN 0000000001 line to DESK/1 on GRN 0000000003 of order 0000000002, with
        /// quantity 2 instead of 10, and swaps INV-504 and 0000A5 for INV-600 and 0000A4. Placed
        /// after CableLineLeftOut, which comments out the GRN 0000000002 line, it gives a second
        /// invoice with one line.
        /// </summary>
        static readonly string[] DeskInvoice = {
            "<GRN>0000000001</GRN><OrderNo>0000000001</OrderNo><LineNo>1</LineNo><ItemCode>ABBuiltIn/15/0/2</ItemCode>",
            "<GRN>0000000003</GRN><OrderNo>0000000002</OrderNo><LineNo>1</LineNo><ItemCode>DESK/1</ItemCode>",
            "<Quantity>10<", "<Quantity>2<", "<ItemTotalQty>10<", "<ItemTotalQty>2<", "INV-504", "INV-600", "0000A5", "0000A4" };

        /// <summary>
        /// Chains two swap lists in order; because each list holds whole from/to pairs, the pairing
        /// survives.
        /// </summary>
        static string[] Join(string[] a, string[] b) { var all = new string[a.Length + b.Length]; a.CopyTo(all, 0); b.CopyTo(all, a.Length); return all; }

        /// <summary>The ledger setting that matches invoices to order lines rather than to goods received.</summary>
        static void MatchToOrderLines(Run run)
        {
            // Edits the copied data, so it must run before the first Post. If the file lacks this
            // exact text, Replace changes nothing and the default setting stays.
            string file = Path.Combine(run.Data, "company1.xml");
            File.WriteAllText(file, File.ReadAllText(file).Replace("<MatchInvCredToOrdRetOnly>false<", "<MatchInvCredToOrdRetOnly>true<"));
        }

        [Fact]
        public void MatchesAnInvoiceToOrderLinesOnce()
        {
            using (var run = new Upload())
            {
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("pop.xml", "pop-invoice")));
                string company = run.Company(1);
                Assert.Contains("Code=\"5000--\" Amount=\"300.00\"", company);
                Assert.Contains("Code=\"5000--\" Amount=\"0.00\"", company);
                Assert.Contains("Code=\"P001/MAT\" Amount=\"0\" Goods=\"20.00\" Quantity=\"5\"", company);
                Assert.Contains("0000A5\t1\t1004\tINV-504\tCHR001\tOK", run.Archive);
                // The posted invoice awaits authorisation, so the authorise program accepts 1004
                // and prints it.
                Assert.Equal("1004", run.Exe("V1Sage200AuthorisePLInvoice.exe", "1 CHR001 1004 u p").Trim());
                // The same lines sent again as INV-505 must not match a second time.
                Assert.Contains("No matching lines found in Sage 200", run.Post(run.Xml("again.xml", "pop-invoice", "INV-504", "INV-505")));
            }
        }

        [Theory]
        [InlineData("Order")]
        [InlineData("Project")]
        public void AddsTheAdditionalChargeToTheMatchedInvoice(string nominals)
        {
            using (var run = new Upload("Nominals=Order", "Nominals=" + nominals))
            {
                // An AddCharge of 25 must post as its own 5000-- line and be counted in the gross
                // value, under either nominal setting.
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("pop.xml", "pop-invoice", "<AddCharge>0<", "<AddCharge>25<")));
                Assert.Contains("Code=\"5000--\" Amount=\"25\"", run.Company(1));
                Assert.Contains("<DocumentGrossValue>409.00</DocumentGrossValue>", run.Company(1));
            }
        }

        [Theory]
        [InlineData("Order", "Amount=\"20.00\"")]
        [InlineData("Project", "Amount=\"0.00\"")]
        public void KeepsOrTakesOutTheNominalOfAProjectLine(string nominals, string cableNominal)
        {
            using (var run = new Upload("Nominals=Order", "Nominals=" + nominals))
            {
                // With order-line matching on, Order leaves the project line's 20.00 on 5000--,
                // while Project takes it off to 0.00. The P001/MAT analysis keeps goods of 20.00
                // either way.
                MatchToOrderLines(run);
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("pop.xml", "pop-invoice")));
                Assert.Contains("<PostedAnalysis Code=\"5000--\" " + cableNominal, run.Company(1));
                Assert.Contains("Code=\"P001/MAT\" Amount=\"0\" Goods=\"20.00\"", run.Company(1));
            }
        }

        [Fact]
        public void CreditsInvoicedOrderLines()
        {
            using (var run = new Upload())
            {
                // The invoice is posted first so that the credit has invoiced order lines to take
                // back; the credit then gets the next URN, 1005.
                run.Post(run.Xml("pop.xml", "pop-invoice"));
                Assert.Contains("SAGEURN=1005", run.Post(run.Xml("credit.xml", "pop-invoice", ">Invoice<", ">Credit<", "INV-504", "CN-504", "0000A5", "0000A4")));
                string company = run.Company(1);
                Assert.Contains("<EntryType>5</EntryType>", company);
                Assert.DoesNotContain("<InvoicedQuantity>10</InvoicedQuantity>", company);
                Assert.Contains("0000A4\t1\t1005", run.Archive);
            }
        }

        [Theory]
        [InlineData("CHR001", "ACE001", "No invoiceable order items found for Ace Office Products")]
        [InlineData("CAB/10", "CAB/99", "Matched on 1 but 2 items in XML file")]
        [InlineData("<GRN>0000000001</GRN>", "", "Matching on GRN failed")]
        public void RefusesLinesItCannotMatch(string from, string to, string message)
        {
            using (var run = new Upload())
            {
                // Each row breaks matching in one way: another supplier, an item code the order
                // lacks, or a line without a GRN. The message must show and nothing may be posted.
                string output = run.Post(run.Xml("pop.xml", "pop-invoice", from, to));
                Assert.Contains(message, output);
                Assert.DoesNotContain("SAGEURN", output);
            }
        }

        [Fact]
        public void CreatesSampleOrdersThatAnInvoiceCanMatch()
        {
            using (var run = new Upload())
            {
                string args = " suser spass auser apass \"" + run.Ini + "\"";
                // Option 0 must print no ten-digit order number; option 3 prints three new ones,
                // 0000000003 to 0000000005.
                Assert.DoesNotMatch("[0-9]{10}", run.Exe(Upload.Exe002, "0" + args));
                Assert.Matches("0000000003\\s+Connected to Sage = True\\s+0000000004\\s+Connected to Sage = True\\s+0000000005\\s", run.Exe(Upload.Exe002, "3" + args));
                Assert.Contains("DocumentNo=\"0000000005\"", run.Company(1));
                MatchToOrderLines(run);
                // The GRN 0000000002 line is left out and the other line is pointed at the new
                // order 0000000003 for quantity 1, which must match.
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("pop.xml", "pop-invoice", Join(CableLineLeftOut, new[] {
                    "<OrderNo>0000000001<", "<OrderNo>0000000003<", "<Quantity>10<", "<Quantity>1<", "<ItemTotalQty>10<", "<ItemTotalQty>1<" }))));
            }
        }

        [Fact]
        public void ServiceKeepsEachUploadsProjectLinesToItself()
        {
            using (var run = new Upload())
            {
                run.Xml("watch/first.xml", "pop-invoice");
                // The service is killed in finally so that a failed assertion leaves no service
                // running.
                using (Process service = run.DebugService())
                {
                    try
                    {
                        Assert.True(run.Appears(Path.Combine(run.Dir, "processed", "first.xml")));
                        // This file is written only once the first has been processed, so the two
                        // uploads run one after the other.
                        run.Xml("watch/second.xml", "pop-invoice", Join(CableLineLeftOut, DeskInvoice));
                        Assert.True(run.Appears(Path.Combine(run.Dir, "processed", "second.xml")));
                    }
                    finally { service.Kill(); }
                }
                // A single P001/MAT in the whole file shows that the second upload posted none of
                // the first one's project lines.
                Assert.Single(Regex.Matches(run.Company(1), "P001/MAT"));
            }
        }
    }
}
