using System;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.PurchaseLedger.Views;


namespace V1Sage200AuthorisePLInvoice
{
    class Program
    {

        
        /// <summary>
        /// Authorises one unauthorised purchase invoice, found by supplier and URN, and prints a
        /// single result line: the URN on success, otherwise a message.
        /// </summary>
        static void Main(string[] args)
        {

            string returnString = "";
            if(args.Length !=5)
            {
                System.Console.WriteLine("Usage: Co SupplierNum URN SageUser SagePassword");
            } else
            {
                long URN = 0;
                string SageUser = "";
                string SupplierNum = "";
                string SagePassword = "";

                int Co = 0;
                bool foundDoc = false;

                // The company number must parse and fit a 16-bit integer; otherwise Convert throws
                // here, before anything is printed.
                Co = Convert.ToInt16(args[0]);
                SupplierNum = args[1];
                URN = Convert.ToInt64(args[2]);
                SageUser = args[3];
                SagePassword = args[4];

                Sage.Accounting.Application app = new Sage.Accounting.Application();

                if (SageConnect(app, Co, SageUser, SagePassword))
                {
                    PurchaseAuthorisationCoordinator authorise = PurchaseAuthorisationCoordinatorFactory.Factory.CreateNew();

                    try
                    {
                        authorise.SupplierFrom = SupplierFactory.Factory.Fetch(SupplierNum.Trim());
                        authorise.SupplierTo = SupplierFactory.Factory.Fetch(SupplierNum.Trim());
                    }
                    catch (Exception) {}

                    
                    // An IsNull account means the supplier fetch found nothing, so the
                    // unauthorised view is not searched.
                    if (authorise.SupplierTo.PLSupplierAccount.IsNull)
                    {
                        returnString = "SupplierNotFound";
                    } else
                    {
                        // Refresh loads PurchaseView for the supplier range set above; the loop
                        // below reads only what it loaded.
                        authorise.Refresh();
                        returnString = "Did not find Unauthorised URN " + URN.ToString() + " for supplier " + SupplierNum;
                        foundDoc = false;
                        foreach (UnauthorisedPurchasesView entry in authorise.PurchaseView)
                        {
                            try
                            {

                                // URNs are compared as strings, so "42" matches 42.
                                if (entry.PostedEntry.PostingReference.URN.ToString() == URN.ToString())
                                {
                                    PurchaseAuthorisationInstrument instrument = entry.Authorise();
                                    instrument.Update();
                                    foundDoc = true;
                                    returnString = URN.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception on any entry replaces the result text, even after a
                                // match, and the loop carries on with the next entry.
                                returnString = ex.Message;
                            }
                        }
                    }

                    //If no unauthorised invoice with that URN was found, check whether the document has been Queried instead. If the document is Queried it actually resides
                    // in the Purchase ledger as a posted Credit note with a string set to something (don't know how the rules work behind it).
                    // if no errors return the URN as a string to the calling program

                    if (foundDoc)
                    {
                        // The URN is set again because a later entry's exception may have replaced
                        // it.
                        returnString = URN.ToString();
                    }
                    else if (!authorise.SupplierTo.PLSupplierAccount.IsNull)
                    {
                        try
                        {
                            Supplier supplier = SupplierFactory.Factory.Fetch(SupplierNum.Trim());
                            //dynamic view and not static view of posted Entries
                            PostedPurchaseAccountEntries postedEntries = (PostedPurchaseAccountEntries)supplier.SupplierAccount.PostedEntries;

                            //only get those where Entry type is credit note.
                            postedEntries.Query.Filters.Add(new Sage.ObjectStore.Filter("EntryType", 0x04L));

                            //ordr our search to get the one with our URN no please. Or nothing if not found.
                            postedEntries.Query.Filters.Add(new Sage.ObjectStore.Filter("URN", URN));
                            postedEntries.Find();

                            //If we return a record then we need to make sure that the document iis still at Query state.
                            if (postedEntries.Count > 0)
                            {
                                // If a Queried document is found, the result stays as the "Did not
                                // find Unauthorised URN" message set earlier.
                                if (postedEntries.First.URN == URN)
                                {
                                    // An empty Queried string means the credit note is no longer
                                    // at Query state.
                                    if (postedEntries.First.Queried.Length == 0) { returnString = "This Document is not at a Queried state"; }

                                }
                            }
                            else
                            {
                                returnString = "Did not find the document in Sage";
                            }
                        }
                        catch (Exception ex)
                        {
                            returnString = "Did not find the supplier in Sage " + ex.Message;

                        }
                    }

                    // Disconnect is reached only after a successful connection.
                    app.Disconnect();
                } else
                {
                    // SageConnect has already printed its own reason, so the caller sees two
                    // lines.
                    returnString = "Failed to log on";
                }



            }

            System.Console.WriteLine(returnString);
        }


        /// <summary>
        /// Connects to a company in Sage 200 and makes it the active company.
        /// </summary>
        /// <param name="app">The application that connects; the caller disconnects it.</param>
        /// <param name="CoId">The number of the company to connect to in Sage 200.</param>
        /// <param name="userName">The Sage user name.</param>
        /// <param name="Password">The Sage password.</param>
        public static bool SageConnect(Sage.Accounting.Application app, int CoId, string userName, string Password)
        {
            string foundBusiness = "NotFound";

            try
            {
                app.Connect();
                // The loop has no break, so if two companies share a number, the last one becomes
                // active.
                for (int i = app.Companies.Count, j = 0; (j < i); j++)
                {
                    if (app.Companies[j].Number == CoId)
                    {
                        app.ActiveCompany = app.Companies[j];
                        foundBusiness = app.ActiveCompany.Name;
                    }
                }

                // The "NotFound" sentinel is replaced only by the name of a matching company.
                if (foundBusiness != "NotFound") { return true; }
                else
                {
                    System.Console.WriteLine("Did not get access to company with ID " + CoId.ToString());
                    return false;
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine("Sage Login failed " + ex.Message);
                return false;
            }
        }


    }
}
