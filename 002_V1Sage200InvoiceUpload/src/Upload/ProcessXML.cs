/*
 * Takes one V1 XML file through to a Sage 200 posting and then files it. process_file refuses to
 * run as the system account, then connects to Sage, reads and checks the XML, and connects to the
 * company the XML names. It then finds the supplier, builds the nominal, tax and project lists,
 * and rejects a header that is already posted. POP files go to POPHelper; NONPOP files go to
 * ProcessNonPop, which calls PLHelper's invoice or credit posting. A numeric URN is written back
 * to an archive row by two runs of an external query tool. When moveIt is set, the file goes to
 * the processed folder only for a positive numeric URN, and otherwise to the failed folder. An
 * exception in the main block skips both steps and leaves the file where it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using V1Sage200InvoiceUpload.Feedback;
using V1Sage200InvoiceUpload.V1Interface;
using V1Sage200InvoiceUpload.TempObjects;
using Sage.Accounting.SagasManager;
using Sage.Accounting.Exceptions;
using Sage.Accounting.Financials;
using Sage.Accounting.PurchaseLedger;
using Sage;
using Sage.Common.Collections;
using System.Threading;
using System.Diagnostics;
using Sage.ObjectStore;
using Sage.Accounting.AccountsCommon;

namespace V1Sage200InvoiceUpload.Upload
{
   class ProcessXML
    {
        /// <summary>
        /// moveIt decides whether the XML is filed away afterwards; without it the file stays put
        /// whatever the outcome.
        /// </summary>
        static public void process_file(string xmlfile, Boolean moveIt)
        {
            Supplier ThisSupplier = null;
            string UrnString = null;
            string Identity = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            // IsSystem is true under the LocalSystem account. The exception below is caught by the
            // final catch, so nothing is posted or moved.
            Boolean WindowsAccount = System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem;
            bool Connected = Sage.Accounting.Application.IsConnected;
            string UpdateStatus = "OK";

            // Starts as an empty instance so ReadError can be set on it when the rough check
            // fails. In that case ReadXMLFile is never called.
            V1XMLData ThisV1XMLData = new V1Sage200InvoiceUpload.V1Interface.V1XMLData();
            try
            {
                if (WindowsAccount)
                {
                    throw new Exception("Service is running as the System Account. Please run as a regular login");
                }
                Sage200.Sage200.GetApplication();
                // Connected is set again from SageApp after GetApplication. If it is false the
                // whole posting block is skipped, UrnString stays null, and the move step below
                // files the XML as failed.
                Connected = SageApp.Sage200App != null;
                if (Connected)
                {
                    if (Convert.ToInt16(IniValues.LogLevel) > 0) Log.LogMessage("Connected. Processing File " + xmlfile);
                    // A cheap structural check runs first; only files that pass are fully read.
                    if (V1XMLData.ReadXML.XMLRoughlyOK(xmlfile))
                    {
                        ThisV1XMLData = V1XMLData.ReadXML.ReadXMLFile(xmlfile);
                    }
                    else
                    {
                        ThisV1XMLData.ReadError = true;
                    }
                    // A read error throws below, so a badly formed file is not moved even when
                    // moveIt is set.
                    if (!ThisV1XMLData.ReadError)
                    {
                        // Populate the analysis lines and check them
                        List<NominalItem> NominalItems = new List<NominalItem>();
                        List<TaxItem> TaxItems = new List<TaxItem>();
                        List<ProjectItem> ProjItems = new List<ProjectItem>();
                        if (Connected)
                        {
                            if (Convert.ToInt16(IniValues.LogLevel) > 0) Log.LogMessage("Invoice Number " + ThisV1XMLData.InvCredNumber + " Date " + ThisV1XMLData.InvCredDate + " for Supplier " + ThisV1XMLData.SupplierRef);
                            // Calculate the header totals and connect to the correct company
                            decimal HeaderTotal = ThisV1XMLData.InvCredGoodsValue + ThisV1XMLData.InvCredTaxValue + ThisV1XMLData.AddCharge;
                            // The company is chosen by the file's CoId before any supplier or list
                            // lookup, and a null ActiveCompany afterwards stops the run.
                            Sage200.Sage200.CompanyConnect(SageApp.Sage200App, ThisV1XMLData.CoId);
                            if (SageApp.Sage200App.ActiveCompany == null)
                            {
                                UpdateStatus = "Upload Failed.Did not succeed with Logging into Sage Company";
                                throw new Exception(" Failed to Connect to the Sage Company " + ThisV1XMLData.CoId.ToString());
                            }
                            // Get the supplier
                            ThisSupplier = POPHelper.GetSupplier(ThisV1XMLData.SupplierRef);
                            if (ThisSupplier == null)
                            {
                                UpdateStatus = "Upload Failed.Supplier not found";
                                throw new Exception(" Did not find the supplier " + ThisV1XMLData.SupplierRef);
                            }
                            // Get the nominal items from the XML, translate from file form to actual nominal and checking they all exist
                            NominalItems = V1XMLData.NominalList(ThisV1XMLData,SageApp.Sage200App);

                            // Get the tax analysis lines from the file a check they all exist
                           TaxItems  = V1Sage200InvoiceUpload.V1Interface.V1XMLData.TaxList(ThisV1XMLData);

                           // Make a list of project items
                           ProjItems = V1XMLData.ProjectList(ThisV1XMLData);
                           
                            // Lookup for duplicate. Do this after the supplier as it is needed in the call to alreadyPosted
                            if (Sage200.Sage200.Sage200Check.alreadyPosted(ThisSupplier, ThisV1XMLData.InvCredNumber, HeaderTotal, ThisV1XMLData.InvCredDate) != null)
                            {
                                UpdateStatus = "Upload failed. Invoice already posted";
                                throw new Exception("Invoice already posted in Sage 200");
                            }
                            try
                            {
                                // InvoiceType is trimmed and upper-cased, so " pop " or "NonPop"
                                // are accepted; any other value throws.
                                switch (ThisV1XMLData.InvoiceType.Trim().ToUpper())
                                {
                                    case "POP":
                                        UrnString = ProcessPop(ThisV1XMLData, ThisSupplier, NominalItems, TaxItems);
                                        break;
                                    case "NONPOP":
                                        UrnString = ProcessNonPop(ThisV1XMLData, ThisSupplier, NominalItems, TaxItems,ProjItems);
                                        break;
                                    default:
                                        throw new Exception("Invoice type is not POP or NONPOP");
                                }
                             }
                            catch (Exception ex)
                            {
                                // The detailed error is logged here and replaced by a generic
                                // exception. The outer catch logs that again, and the file is not
                                // moved.
                                Log.LogMessage("Process file:" + Log.ExceptionToString(ex, IniValues.LogLevel));
                                throw new Exception("Call to process the file failed");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Abandoned processing due to read error");
                    }
                }
                int Urn_Num;
                // TryParse is false for a null or non-numeric result, so the URN is printed and
                // archived only after a successful posting.
                bool IsNum = int.TryParse(UrnString, out Urn_Num);
                if (IsNum)
                {
                    // Writes the URN to standard output in a fixed SAGEURN= form, one line per
                    // posted file.
                    Console.WriteLine("SAGEURN=" + UrnString);
                    UpdateDbArchive(UrnString, ThisV1XMLData.BlobId, UpdateStatus);
                }
                if (moveIt)
                {
                    if (!string.IsNullOrEmpty(UrnString))
                        
                    {
                        long UrnValue;
                        // ProcessNonPop returns text such as "Posting failed" on error; that text
                        // fails to parse here and sends the file to the failed folder.
                        if (long.TryParse(UrnString, out UrnValue) && UrnValue > 0)
                        {
                            Log.LogMessage("URN is numeric. Moved " + Path.GetFileName(xmlfile) + " to " + IniValues.Processed);
                            // Copy overwrites a file of the same name in the target folder; the
                            // source is deleted only after the copy succeeds.
                            File.Copy(xmlfile, (IniValues.Processed + @"\" + Path.GetFileName(xmlfile)), true);
                            File.Delete(xmlfile);
                        }
                        else
                        {
                            Log.LogMessage("URN not numeric. Moved " + Path.GetFileName(xmlfile) + " to " + IniValues.Failed);
                            File.Copy(xmlfile, (IniValues.Failed + @"\" + Path.GetFileName(xmlfile)), true);
                            File.Delete(xmlfile);
                        }
                    }
                    else // no URN generated Move to failed and log. URN would not be numeric
                    {
                        if (Convert.ToInt16(IniValues.LogLevel) > 0) Log.LogMessage("No URN. Moved " + Path.GetFileName(xmlfile) + " to " + IniValues.Failed);
                        File.Copy(xmlfile, (IniValues.Failed + @"\" + Path.GetFileName(xmlfile)), true);
                        File.Delete(xmlfile);
                    }
                }

            }
            // Exceptions are caught here
            catch (NullReferenceException ex)
            {
                // Every catch below runs instead of the archive update and the move, so the XML
                // stays in its folder.
                Log.LogMessage("Null Ref Exception.");
                UpdateStatus = "Upload Failed (Null Ref)";
            }
            catch (DatabaseException ex)
            {
                Log.LogMessage("Database Exception. Sql server may have been restarted");
                UpdateStatus = "Upload Failed (Sql error)";
            }
            catch (Exception ex)
            {
                // How much of the exception is logged depends on LogLevel.
                Log.LogMessage("Unexpected data error:" + Log.ExceptionToString(ex, IniValues.LogLevel));
            }
            // disconnection is handled from the calling procedure
            if (Convert.ToInt16(IniValues.LogLevel) > 0) Log.LogMessage("Finished processing ");
        }

        /// <summary>
        /// Runs the query tool twice against the archive row keyed by BlobId: first to set its URN,
        /// then its V1_Status. Connection values come from IniValues and Params. A missing BlobId
        /// only logs and runs nothing.
        /// </summary>
        static public void UpdateDbArchive(string SageURN, string BlobId, string Status)
        {
            string cmdArgs = null;
            string PrintedOut = null;
            if (String.IsNullOrEmpty(BlobId))
            {
                Log.LogMessage("No BlobId. Cannot update DbArchive");
            }
            else
            if (BlobId.Length > 0)
            {
                cmdArgs = "  -s " + IniValues.ArchServer + " -o " + IniValues.ArchWritePort + " -u " + Params.ArchUser + " -p " + Params.ArchPass + " -d " + IniValues.ArchTable + " -f blob  -v " + QuoteArg(BlobId);
                // An empty URN becomes a single space so the -b option still has a value; QuoteArg
                // returns whitespace-only text unchanged.
                if (SageURN == null) SageURN = " ";
                if (SageURN.Length == 0) SageURN = " ";
                cmdArgs = cmdArgs + " -a URN -b " + QuoteArg(SageURN);

                // The tool runs from the V1 folder without the shell, so its output can be
                // redirected and captured.
                Process urnUpdate = new Process();
                urnUpdate.StartInfo.FileName = IniValues.DbCsQuery;
                urnUpdate.StartInfo.Arguments = cmdArgs;
                urnUpdate.StartInfo.UseShellExecute = false;
                urnUpdate.StartInfo.WorkingDirectory = IniValues.V1Folder;
                urnUpdate.StartInfo.RedirectStandardOutput = true;
                urnUpdate.Start();
                // All output is read before WaitForExit, so the child cannot block on a full
                // output pipe while this process waits.
                PrintedOut = urnUpdate.StandardOutput.ReadToEnd();
                urnUpdate.WaitForExit();
                urnUpdate.Dispose();

                if (Convert.ToInt16(IniValues.LogLevel) > 0)
                {
                    Log.LogMessage("Output from DbCsQuery 1:" + PrintedOut);
                }

                // Second run against the same blob row, this time writing Status into V1_Status.
                cmdArgs = "  -s " + IniValues.ArchServer + " -o " + IniValues.ArchWritePort + " -u " + Params.ArchUser + " -p " + Params.ArchPass + " -d " + IniValues.ArchTable +
                                " -f blob  -v " + QuoteArg(BlobId) + " -a V1_Status -b " + QuoteArg(Status);

                Process statusUpdate = new Process();
                statusUpdate.StartInfo.FileName = IniValues.DbCsQuery;
                statusUpdate.StartInfo.Arguments = cmdArgs;
                statusUpdate.StartInfo.UseShellExecute = false;
                statusUpdate.StartInfo.RedirectStandardOutput = true;
                statusUpdate.StartInfo.WorkingDirectory = IniValues.V1Folder;
                statusUpdate.Start();
                PrintedOut = statusUpdate.StandardOutput.ReadToEnd();
                statusUpdate.WaitForExit();
                statusUpdate.Dispose();

                if (Convert.ToInt16(IniValues.LogLevel) > 0)
                {
                    Log.LogMessage("Output from DbCsQuery 2:" + PrintedOut);
                }
            }
        }

        // Quotes a value so that it is passed to the query tool as a single argument
        static string QuoteArg(string Value)
        {
            // Null, empty and whitespace-only values are returned untouched.
            if (String.IsNullOrEmpty(Value) || Value.Trim().Length == 0) return Value;
            // Values with no space, tab or quote need no quoting and are returned as they are.
            if (Value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0) return Value;
            StringBuilder Quoted = new StringBuilder("\"");
            // Backslashes are held back until the next character shows whether they precede a
            // quote.
            int Backslashes = 0;
            foreach (char c in Value)
            {
                if (c == '\\')
                {
                    Backslashes++;
                    continue;
                }
                // A backslash run before a quote is doubled, plus one to escape the quote itself.
                // For example, a"b becomes "a\"b".
                if (c == '"')
                    Quoted.Append('\\', Backslashes * 2 + 1);
                else
                    Quoted.Append('\\', Backslashes);
                Quoted.Append(c);
                Backslashes = 0;
            }
            // Backslashes at the end are doubled so the closing quote is not escaped. For example,
            // x y\ becomes "x y\\".
            Quoted.Append('\\', Backslashes * 2);
            Quoted.Append('"');
            return Quoted.ToString();
        }

        /// <summary>
        /// The XML data is passed by reference to POPHelper, and whatever text it returns is
        /// treated as the URN by process_file.
        /// </summary>
        static public string ProcessPop(V1XMLData V1XMLData, Supplier supplier, List<NominalItem> nominalItems, List<TaxItem> taxItems)
        {
            Log.LogMessage("Processing POP");
            return POPHelper.PostAndMatchInvoice(ref V1XMLData, supplier, nominalItems, taxItems);
            
        }

        /// <summary>
        /// Picks the posting by InvoiceCredit, which must be exactly "Invoice", "Credit" or
        /// "CreditNote" (case-sensitive). It returns the URN, "" for unmatched project lines, or a
        /// failure message; none of these except a URN is numeric.
        /// </summary>
        static public string ProcessNonPop(V1XMLData V1XMLData, Supplier supplier, List<NominalItem> nominalItems, List<TaxItem> taxItems, List<ProjectItem> projItems)
        {
            string result;
            // The invoice date text is parsed with en-GB rules, so day comes before month.
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-GB");
            Log.LogMessage("Processing NONPOP");
            try
            {
                switch (V1XMLData.InvoiceCredit)
                {
                    case "Invoice":
                        try
                        {
                            result = PLHelper.PostNonPOPInvoice(supplier, Convert.ToDateTime(V1XMLData.InvCredDate,cultureInfo), V1XMLData.InvCredNumber, V1XMLData.SecondRef, V1XMLData.InvCredGoodsValue, V1XMLData.InvCredTaxValue, V1XMLData.SettlementDiscount, V1XMLData.Exchange_Rate, nominalItems, taxItems, V1XMLData.EarlySettleTax, projItems);
                           Log.LogMessage(result);
                        }
                        catch (Sage.Accounting.Exceptions.Ex10010Exception exc) // Nominal
                        {
                            // This exception is treated as an unknown nominal account; the fixed
                            // text is returned in place of a URN.
                            result = "Unknown nominal account";
                            Log.LogMessage(result);
                        }
                        catch (Exception exc)
                        {
                            // Any other posting error returns "Posting failed", which process_file
                            // files as failed.
                            result = "Posting failed";
                            Log.LogMessage("Post failed:" + Log.ExceptionToString(exc, IniValues.LogLevel));
                        }
                        break;
                    case "Credit":
                    case "CreditNote":
                        // The credit path has no inner catch. Its posting errors reach the outer
                        // catch below and return the same text as an unknown InvoiceCredit value.
                        result = PLHelper.PostNonPOPCredit(supplier, Convert.ToDateTime(V1XMLData.InvCredDate,cultureInfo), V1XMLData.InvCredNumber, V1XMLData.SecondRef, V1XMLData.InvCredGoodsValue, V1XMLData.InvCredTaxValue, V1XMLData.SettlementDiscount, V1XMLData.Exchange_Rate, nominalItems, taxItems, V1XMLData.EarlySettleTax,projItems);
                        Log.LogMessage(result);
                        break;
                    default:
                        throw new Exception("Unknown Value in InvoiceCredit of the XML file. Should be 'Invoice','Credit' or 'CreditNote'");
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage("ReadingXML:" + Log.ExceptionToString(ex, IniValues.LogLevel));
                // A non-numeric result, so process_file neither archives it nor moves the file to
                // the processed folder.
                result = "unknown value in the XML file InvoiceCredit node";

            }
            return result;
        }



    }
}
