/*
 * Matches a supplier invoice or credit note, read from V1XMLData, against Sage 200 purchase order
 * items, then posts it and returns the posting reference. PostAndMatchInvoice filters the
 * supplier's invoiceable items by the XML lines' order numbers and pairs each item with an unused
 * XML line of the same order number and item code. GetGRNItem selects goods-received lines, and
 * GetProjects builds project records for the later project analysis. After posting, the resulting
 * TradingNotificationInstrument is adjusted inside one transaction: extra charges, tax rebalancing
 * and nominal reductions. Static lists hold the matched state between these steps, so
 * PostAndMatchInvoice clears them and must run before the helpers that read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.TradeLedger;
using Sage.Accounting.Common;
using Sage.ObjectStore;
using Sage.Accounting.ProjectCosting;
using Sage.Common.Data;
using V1Sage200InvoiceUpload.Feedback;
using V1Sage200InvoiceUpload.V1Interface;
using V1Sage200InvoiceUpload.TempObjects;
using Sage.Accounting.ProjectCosting.Integration;
using System.Globalization;

namespace V1Sage200InvoiceUpload.Upload
{
    /// <summary>
    /// Stateless apart from its static fields, which PostAndMatchInvoice fills and its helper
    /// methods read back during the same call.
    /// </summary>
    public class POPHelper
    {
        /// <summary>
        /// Snapshot of the posted instrument's nominal lines, taken by BackupNominals.
        /// RestoreNominals and DecreaseProjNominals read it back.
        /// </summary>
        public static List<NominalItem> OrderNomItems = new List<NominalItem>();
        /// <summary>
        /// One flag per matched invoiceable item, in match order, telling whether its order line
        /// carries a project code. DecreaseProjNominals pairs it by index with OrderNomItems.
        /// </summary>
        public static List<bool> OrderHasProject = new List<bool>();
        /// <summary>
        /// Instrument produced by the last Post. ProjectAnalysis and DecreaseGRNNominals act on it
        /// directly, so it must be set before either is called.
        /// </summary>
        public static TradingNotificationInstrument tradingNotificationInstrument;
        /// <summary>
        /// Backing list for ProjDataLines. It holds one entry per matched XML line that names a
        /// project.
        /// </summary>
        public static List<ProjectData> m_projdata = new List<ProjectData>();
        public static List<ProjectData> ProjDataLines
        {
            get { return m_projdata; }
            set { m_projdata = value; }
        }
        /// <summary>
        /// Project details of one matched XML line. The order line number is kept as text, so it is
        /// compared with PrintSequenceNumber as a string.
        /// </summary>
        public class ProjectData
        {
            public string ProjectNumber { get; set; }
            public string OrderNumber { get; set; }
            public string OrderLineNumber { get; set; }
            public string GRNNumber { get; set; }
            public long ProjectItemID { get; set; }
            public NominalSpecification NominalSpecification { get; set; }
            public decimal Quantity { get; set; }
            public decimal Value { get; set; }

            public ProjectData() { }
        }

        /// <summary>
        /// Runs the whole match-and-post flow. It returns the posting URN as a string, or an empty
        /// string when the posting step fails, because that failure is logged and not rethrown.
        /// Errors before posting throw: no invoiceable items, unmatched lines, GRN matching failure
        /// or a validation failure.
        /// </summary>
        public static string PostAndMatchInvoice(
            ref V1XMLData V1XMLData,
            Supplier Supplier,
            List<NominalItem> NominalItems,
            List<TaxItem> TaxItems)
        {
            Log.AddLog("POP and Match Invoice");
            // The lists are static: without this, a later upload in the same run (the service
            // modes) would also carry this upload's project lines and match flags.
            OrderHasProject.Clear();
            ProjDataLines.Clear();
            string posting_reference = "";
            int match_count = 0;
            bool is_charge_matching_on = false;
            decimal net_changes = 0m;
            decimal tax_changes = 0m;
            // en-GB makes Convert.ToDateTime read a numeric date day-first. Passing a different
            // culture would swap day and month for ambiguous dates.
            CultureInfo culture = new CultureInfo("en-GB");

            Log.AddLog("Assign header Data");
            POPMatchInvCredCoordinator popMatchInvCredCoordinator = new POPMatchInvCredCoordinator();
            Log.AddLog("Exceptions Off");
            // Runs right after the coordinator is created, before any header property is set, so
            // the registered warnings already apply when Supplier is assigned and when Validate
            // runs.
            ExceptionsOff(popMatchInvCredCoordinator);
            // An unparseable InvCredDate throws FormatException here, before any Sage state is
            // touched.
            DateTime transaction_date = Convert.ToDateTime(V1XMLData.InvCredDate, culture);
            popMatchInvCredCoordinator.MatchInvoices = V1XMLData.MatchInvoices;
            popMatchInvCredCoordinator.InvoiceCreditDate = transaction_date;
            popMatchInvCredCoordinator.InvoiceCreditNo = V1XMLData.InvCredNumber;
            popMatchInvCredCoordinator.ExchangeRate = V1XMLData.Exchange_Rate;
            try
            {
                popMatchInvCredCoordinator.Supplier = Supplier;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting Supplier:" + e.Message);
                // The thrown exception carries no message; the cause appears only on the console
                // line above.
                throw new System.Exception();
            }
            Log.AddLog("Supplier set");
            // Goods-received matching is attempted only when the ledger setting
            // MatchInvCredToOrdRetOnly is false.
            is_charge_matching_on = !popMatchInvCredCoordinator.POPLedger.Setting.MatchInvCredToOrdRetOnly;
            // Every XML line must be matched by the end of the loop, and this count is what
            // match_count is checked against.
            int count_lines = V1XMLData.TranLines.Count();
            
            Log.AddLog("Assign Header completed");

 
            Log.AddLog("About to Count Transaction lines");
            // Loads the supplier's invoiceable items; the DocumentNo filter below is added to the
            // same query and applied by Find.
            popMatchInvCredCoordinator.PopulateInvCredItems();
            if (popMatchInvCredCoordinator.InvCredItems.IsEmpty) throw new System.Exception("No invoiceable order items found for " + Supplier.Name);
            Log.AddLog("Filter by Supplier");
            var transactionLines = V1XMLData.TranLines;
            // Joins all order numbers with commas, for example lines for 1001, 1002 and 1001 give
            // "1001,1002,1001". Repeated numbers become repeated filters, which do not change the
            // result. Aggregate with no seed throws InvalidOperationException when TranLines is
            // empty.
            var documentnofilter = transactionLines.Aggregate((j, k) => new DbCInvoiceLine { OrderNo = j.OrderNo + "," + k.OrderNo }).OrderNo;
            Log.AddLog("Document Filter String: " + documentnofilter);
            Filters filters = new Filters();
            // Builds one DocumentNo equality filter per order number in a single group. From the
            // second filter on the group's operator is Or, so any listed order qualifies; with one
            // order number the default operator is left in place.
            for (int i = 0; i < documentnofilter.Split(',').Length; i++)
            {
                if (i > 0)
                    filters.LogicalOperator = LogicalOperator.Or;
                Filter filter = new Filter();
                filter.Name = "DocumentNo";
                filter.FilterOperator = FilterOperator.Equal;
                filter.Value = documentnofilter.Split(',')[i];
                filters.Add(filter);
            }
            popMatchInvCredCoordinator.InvCredItems.Query.Filters.Add(filters);
            popMatchInvCredCoordinator.InvCredItems.Find();
            Log.AddLog("Filter by Supplier and Invoice");
            bool has_header_tax = false;
            Log.AddLog("Total InvCredItems: " + popMatchInvCredCoordinator.InvCredItems.Count);
            Log.AddLog("Total XMLTranLine: " + V1XMLData.TranLines.Count);
            // For each invoiceable item, the inner loop takes the first XML line with the same
            // order number and trimmed item code whose IsTaken is still empty. Each XML line is
            // therefore used once, and each item is matched to at most one line because of the
            // break.
            foreach (POPInvCredItem itemLine in popMatchInvCredCoordinator.InvCredItems)
            {
                POPOrderReturnLine ordLine = new POPOrderReturnLine();
                // Loads the order line behind this item to get its item code, description and
                // print sequence number.
                ordLine.Read(itemLine.POPOrderReturnLineDbKey);
                string description = ordLine.ItemDescription;
                int ordseqno = ordLine.PrintSequenceNumber;
                string orditemcode = ordLine.ItemCode;
                
                foreach (DbCInvoiceLine XMLTranLine in V1XMLData.TranLines)
                {
                    if (XMLTranLine.OrderNo == itemLine.DocumentNo && XMLTranLine.ItemCode.Trim() == orditemcode.Trim() && (XMLTranLine.IsTaken == null || XMLTranLine.IsTaken == ""))
                    {
                    
                        Log.AddLog("XML Order NO. " + XMLTranLine.OrderNo + "XMLTranLine line " + XMLTranLine.LineNo.Trim() + " XML Order line Item Code " + XMLTranLine.ItemCode + " Description " + XMLTranLine.ItemDescription);
                        Log.AddLog("Order line " + ordseqno.ToString() + " Description: " + description);
                        itemLine.IsSelected = true;
                        Log.AddLog("Order Item Code: " + ordLine.ItemCode);
                        Log.AddLog("Order Item Description: " + ordLine.ItemDescription);
                        Log.AddLog("Order Line Quantity: " + ordLine.LineQuantity);

                        // Adds one flag per match, so OrderHasProject stays in step with the order
                        // in which items were matched.
                        if(HasPCItem(itemLine))
                        {
                            OrderHasProject.Add(true);
                        }
                        else
                        {
                            OrderHasProject.Add(false);
                        }

                       // A line naming a project goes into ProjDataLines. Otherwise the else body,
                       // which is the whole try block, may select GRN lines for it. The steps from
                       // IsSelected onward run in both cases.
                       if(!String.IsNullOrEmpty(XMLTranLine.Project))
                       {
                            ProjDataLines.Add(GetProjects(XMLTranLine, ordLine));
                       }

                       else 
							try
							{
							    // Goods-received lines are selected only when charge matching is
							    // on and the XML GRN is not the text "000000".
							    if (is_charge_matching_on && XMLTranLine.GRN.ToString() != "000000")
							    {
							        GetGRNItem(itemLine, XMLTranLine);
							    }
							}
							catch (Exception ex)
							{
							    // Wraps any GRN selection error. The original message is appended
							    // directly with no separator.
							    throw new System.Exception("Matching on GRN failed" + ex.Message);
							}

                        itemLine.IsSelected = true;
                        // The invoiced quantity comes from ItemTotalQTY, while the unit price
                        // below divides by Quantity.
                        itemLine.LineUnitQuantity = XMLTranLine.ItemTotalQTY;

                        net_changes = net_changes + XMLTranLine.Nett;
                        tax_changes = tax_changes + XMLTranLine.Tax;

                        // Unit price is Nett divided by Quantity, for example 150 over 3 gives 50.
                        // A zero quantity uses Nett itself as the unit price and avoids dividing
                        // by zero.
                        if (XMLTranLine.Quantity == 0)
                        {
                            itemLine.NewDiscountedUnitPrice = XMLTranLine.Nett;
                        }
                        else 
                        {
                            itemLine.NewDiscountedUnitPrice = XMLTranLine.Nett / XMLTranLine.Quantity;
                        }
                            match_count++;
                            // Marking the line "Y" stops the same XML line from matching a later
                            // invoiceable item.
                            XMLTranLine.IsTaken = "Y";
                            Log.AddLog("Total Matchcount: " + match_count.ToString() + " out of " + count_lines.ToString() + " XML and " + popMatchInvCredCoordinator.InvCredItems.Count.ToString() + " InvCredItems");
                            break;
                    }
                    // This check sits after the match block, so it runs only for XML lines that
                    // did not match. It sets the flag when such a pass meets an invoiceable item
                    // with a nonzero LandedCostsType, which later switches on tax rebalancing.
                    if (!has_header_tax && itemLine.LandedCostsType != 0)
                        has_header_tax = true;

                }
            }

            Log.AddLog("Fill the invoice details");

            posting_reference = "";

            // Partial matches are refused. For example, 2 matched out of 3 XML lines throws
            // "Matched on 2 but 3 items in XML file".
            if (match_count == 0) throw new Exception("No matching lines found in Sage 200");
            if(match_count != count_lines) throw new Exception("Matched on " + match_count.ToString() + " but " + count_lines.ToString() + " items in XML file");

            // The two throws above leave only the case where the counts are equal.
            if (match_count == count_lines)
            {
                // Goods and tax for validation are the sums of the matched XML lines' Nett and
                // Tax.
                popMatchInvCredCoordinator.InvCredGoodsValue = net_changes;
                popMatchInvCredCoordinator.InvCredTaxValue = tax_changes;
                try
                {
                    Log.AddLog("About to Validate");
                    popMatchInvCredCoordinator.Validate();
                    Log.AddLog("Validation complete");
                }
                catch (Exception e)
                {
                    Log.LogMessage(Log.ExceptionToString(e, IniValues.LogLevel));
                    // The validation detail is logged above; the exception thrown to the caller
                    // has only a fixed message.
                    throw new System.Exception("Matching Validation failed");
                }


                try
                {
                    // All changes after posting are made inside this transaction. Commit is
                    // reached only when every step before it succeeds.
                    using (PersistentObjectTransaction trans = new PersistentObjectTransaction())
                    {
                        Log.AddLog("About to Post");
                        PendingPurchaseBatchEntry pending = popMatchInvCredCoordinator.Post();
                        Log.AddLog("Post Completed");

                        // MatchInvoices picks the batch item type: an invoice item when true and a
                        // credit note item when false. The first item's instrument becomes the
                        // shared static instrument.
                        if (V1XMLData.MatchInvoices)
                        {
                            var pending_batch_item = pending.BatchItems.First as PendingPurchaseInvoiceBatchItem;
                            tradingNotificationInstrument = pending_batch_item.TradeInstrument as TradingNotificationInstrument;
                        }

                        else
                        {
                            var pending_batch_item = pending.BatchItems.First as PendingPurchaseCreditNoteBatchItem;
                            tradingNotificationInstrument = pending_batch_item.TradeInstrument as TradingNotificationInstrument;

                        }

                        tradingNotificationInstrument.SecondReferenceNo = V1XMLData.SecondRef;

                        if(V1XMLData.AddCharge > 0)
                        {
                            // Adds a nominal line for the additional charge. Its narrative is set
                            // by the narrative loop below, which runs over every line including
                            // this one.
                            ApplyAddAnalysis(tradingNotificationInstrument, V1XMLData.AddCharge, V1XMLData.AddChargeAc, V1XMLData.AddChargeCC, V1XMLData.AddChargeDept);

                        }

                        // NetValue comes from the XML header goods value plus the additional
                        // charge, not from the summed line values.
                        tradingNotificationInstrument.NetValue = V1XMLData.AddCharge + V1XMLData.InvCredGoodsValue;
                        // When SettlementDiscount is zero the header tax is used. Otherwise
                        // EarlySettleTax replaces it.
                        if (V1XMLData.SettlementDiscount == 0)
                            tradingNotificationInstrument.TaxValue = V1XMLData.InvCredTaxValue;
                        else
                            tradingNotificationInstrument.TaxValue = V1XMLData.EarlySettleTax;

                        for (int i = 0; i < tradingNotificationInstrument.NominalAnalysisItems.Count; i++)
                        {
                            // Every nominal line gets the XML narrative, or "DbCapture" when the
                            // XML has none.
                            if (V1XMLData.Narrative == null)
                                tradingNotificationInstrument.NominalAnalysisItems[i].Narrative = "DbCapture";
                            else
                                tradingNotificationInstrument.NominalAnalysisItems[i].Narrative = V1XMLData.Narrative;
                        }

                        tradingNotificationInstrument.Queried = IniValues.QueryFlag;

                        // When the analysis total differs from NetValue, tax is scaled and a
                        // balancing line is added. For example, analysis 100, core tax 20 and net
                        // 110 give tax 20×110/100 = 22 and a line of 10. A zero analysis total
                        // would make the division throw.
                        if (has_header_tax && (tradingNotificationInstrument.NominalAnalysisTotal != tradingNotificationInstrument.NetValue))
                        {
                            decimal shouldbe = tradingNotificationInstrument.NominalAnalysisTotal;
                            decimal tax = tradingNotificationInstrument.CoreTaxValue;
                            decimal net = tradingNotificationInstrument.NetValue;
                            decimal NewTaxValue = (tax * net) / shouldbe;
                            decimal diff = net - shouldbe;
                            tradingNotificationInstrument.TaxValue = NewTaxValue;

                            if (tradingNotificationInstrument.NominalAnalysisItems.Count > 0)
                            {
                                // The balancing line goes to the supplier's default nominal code
                                // and copies the first line's narrative. It is added only when at
                                // least one line already exists.
                                NominalAnalysisItem nominalItem = (NominalAnalysisItem)tradingNotificationInstrument.NominalAnalysisItems.AddNew();
                                nominalItem.NominalSpecification = Supplier.DefaultNominalCode;
                                nominalItem.Narrative = tradingNotificationInstrument.NominalAnalysisItems[0].Narrative;
                                nominalItem.Amount = diff;
                            }

                        }

                    // DecreaseGRNNominals reads only ProjDataLines, so only XML lines that named a
                    // project are reduced here.
                    if(is_charge_matching_on)
                        DecreaseGRNNominals(ProjDataLines, popMatchInvCredCoordinator);


                    // Snapshots the nominal lines after the charge, balancing and GRN adjustments.
                    // The snapshot is taken before project analysis changes anything.
                    BackupNominals(tradingNotificationInstrument, OrderNomItems);

                    // Project handling runs only when at least one matched XML line named a
                    // project.
                    if (ProjDataLines.Count() > 0)
                       {

                            PCProjectAnalysisCoordinator PITradingNotificationInstrumentCoordinator = (PCProjectAnalysisCoordinator)tradingNotificationInstrument.GetExtension(typeof(Sage.Accounting.ProjectCosting.Integration.PCProjectAnalysisCoordinator));
                            // Clears existing project analysis so that ProjectAnalysis rebuilds it
                            // only from ProjDataLines.
                            PITradingNotificationInstrumentCoordinator.ProjectAnalysisItems.Clear();
                            // only run this if there is a Project POO
                            ProjectAnalysis(ProjDataLines, popMatchInvCredCoordinator);
                            
                            // With the setting "Order" the snapshot is put back as it was. Any
                            // other value subtracts the project items' amounts from their nominal
                            // lines instead.
                            if(IniValues.Nominals == "Order")
                                RestoreNominals(tradingNotificationInstrument);
                            else
                                DecreaseProjNominals(tradingNotificationInstrument);
                       }
                        Log.AddLog("about to update");
                        tradingNotificationInstrument.Update();
                        // The posting URN is read after Update and before Commit. This is the
                        // value the method returns.
                        posting_reference = tradingNotificationInstrument.PostingReference.URN.ToString();
                        Log.AddLog("About to commit");
                        trans.Commit();
                        Log.AddLog("Committed");
                    }
                }
                catch (Exception e)
                {
                    // A posting failure is logged and not rethrown. The method then returns
                    // whatever posting_reference holds, which is empty unless the URN line above
                    // ran.
                    Log.LogMessage(Log.ExceptionToString(e, IniValues.LogLevel));
                }
            }

            return posting_reference;
          
        }

    /// <summary>
    /// Returns true when the order line behind the item has a non-empty project code. Comment lines
    /// always give false.
    /// </summary>
    private static bool HasPCItem(POPInvCredItem Invoiceableitem)
    {
        int itemOrdNo = 0;
        String purchaseorder_ProjectNumber = "";
            // get order header  id
            POPOrders recentOrders = new POPOrders();
            recentOrders.Query.Filters.Add(new Filter("DocumentNo", Invoiceableitem.POPOrderReturnLine.POPOrderReturn.DocumentNo));
            recentOrders.Find();
            // Takes the first order found with the item's document number. An empty result makes
            // this index access throw.
            POPOrder poporder = recentOrders[0];
            // Finds the line by position, assuming the order's Lines are in print sequence. For
            // example, print sequence 3 reads Lines[2].
            itemOrdNo = Invoiceableitem.POPOrderReturnLine.PrintSequenceNumber - 1;

                POPOrderReturnLine ordRetLine = poporder.Lines[itemOrdNo];

                // if the line is not a comment line , 
                if (!(ordRetLine is POPCommentLine))
                {
                    //read in POPOrderReturnLine from the Invoiceable item
                    System.Collections.ArrayList popOrderReturnLines = new System.Collections.ArrayList();
                    popOrderReturnLines.Add(ordRetLine);
                    // Builds a line coordinator over this single order line to reach its project
                    // and project cost item.
                    POPOrderLineCoordinator poplc = POPOrderLineCoordinatorFactory.Factory.CreateNew(popOrderReturnLines);
                    purchaseorder_ProjectNumber = poplc.Project.Code;
                    string purchaseOrder_ProjectItemName = poplc.ProjectCostItem.Description;
                }
         if(!String.IsNullOrEmpty(purchaseorder_ProjectNumber))
            return true;
         else
            return false;
    }

        /// <summary>
        /// Clears the static OrderNomItems and then appends copies of the instrument's nominal
        /// lines to ONomItems. The only call passes OrderNomItems itself, so the static snapshot is
        /// rebuilt. Each copy keeps the specification, narrative and amount.
        /// </summary>
        private static void BackupNominals(TradingNotificationInstrument Instrument, List<NominalItem> ONomItems)
        {
            OrderNomItems.Clear();
            foreach (NominalAnalysisItem nomItem in Instrument.NominalAnalysisItems)
            {
                NominalItem itm = new NominalItem();
                itm.NominalSpecification = nomItem.NominalSpecification;
                itm.Narrative = nomItem.Narrative;
                itm.Amount = nomItem.Amount;
                ONomItems.Add(itm);
            }

        }
        /// <summary>
        /// Replaces every nominal line on the instrument with the entries in OrderNomItems, in
        /// snapshot order.
        /// </summary>
        private static void RestoreNominals(TradingNotificationInstrument tradingNotificationInstrument)
        {
            tradingNotificationInstrument.NominalAnalysisItems.Clear();
            foreach (var item in OrderNomItems)
            {
                NominalAnalysisItem newitem = tradingNotificationInstrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;
                newitem.NominalSpecification = item.NominalSpecification;
                newitem.Amount = item.Amount;
                newitem.Narrative = item.Narrative;
            }

        }
        /// <summary>
        /// Builds the project record for one matched XML line. The nominal specification comes from
        /// the order line, and quantity and value come from the XML line. Value is the line's Nett
        /// total, not a unit price.
        /// </summary>
        private static ProjectData GetProjects(DbCInvoiceLine XMLTranLine, POPOrderReturnLine orderLine)
        {
            ProjectData projData;


            // Queries project entries whose SourceEntryID is the order line's primary key.
            PCProjectEntries projEntries = PCProjectEntriesFactory.Factory.CreateNew();
            projEntries.Query.Filters.Add(new Filter("SourceEntryID", orderLine.PrimaryKey.GetLong()));
            projEntries.Find();
            PCProjectEntry projEntry = projEntries.First;

            projData = new ProjectData
            {
                OrderNumber = XMLTranLine.OrderNo,
                OrderLineNumber = XMLTranLine.LineNo,
                GRNNumber = XMLTranLine.GRN,
                ProjectNumber  = XMLTranLine.Project,
                ProjectItemID = Convert.ToInt64(XMLTranLine.ProjectItem),
                NominalSpecification = orderLine.NominalSpecification,
                Quantity = XMLTranLine.Quantity,
                Value = XMLTranLine.Nett
            };

            return projData;
        }

        /// <summary>
        /// Adds one project cost analysis item per ProjDataLines entry to the static instrument.
        /// The invoice or credit note coordinator is chosen by MatchInvoices. Entries whose project
        /// item ID finds no cost item are skipped without error.
        /// </summary>
        public static void ProjectAnalysis(List<ProjectData> ProjDataLines, POPMatchInvCredCoordinator popMatchInvCredCoordinator)
        {
            PCProjectPurchaseInvoiceAnalysisCoordinator PIProjAnalysisCoord = null;
            PCProjectPurchaseCreditNoteAnalysisCoordinator PCNProjAnalysisCoord = null;


            if (popMatchInvCredCoordinator.MatchInvoices)
            {
                PIProjAnalysisCoord = PCProjectPurchaseInvoiceAnalysisCoordinatorFactory.Factory.CreateNew(tradingNotificationInstrument);
                PIProjAnalysisCoord.UseDetails = true;
            }

            else
            {
                PCNProjAnalysisCoord = PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory.Factory.CreateNew(tradingNotificationInstrument);
                PCNProjAnalysisCoord.UseDetails = true;
            }

            foreach (ProjectData projData in ProjDataLines) 
            {
                PCProject project = PCProjectFactory.Factory.Fetch(projData.ProjectNumber);
                PCProjectCostItems projCostItems = PCProjectCostItemsFactory.Factory.CreateNew();
                // The cost item is looked up by PCProjectItemID. Only the first result is used.
                projCostItems.Query.Filters.Add(new Filter("PCProjectItemID", projData.ProjectItemID));
                projCostItems.Find();

                PCProjectCostItem projCostItem = projCostItems.First;

                if (projCostItem!= null)
                {
                    if (popMatchInvCredCoordinator.MatchInvoices)
                    {
                        PCProjectCostAnalysisItem item = (PCProjectCostAnalysisItem)PIProjAnalysisCoord.ProjectAnalysisItems.AddNew();
                        item.Project = project;
                        item.ProjectCostItem = projCostItem;
                        item.Quantity = projData.Quantity;
                        item.GoodsValue = projData.Value;
                        // Each item is validated as it is added, so a bad entry throws here and
                        // stops the remaining entries.
                        item.Validate();
                    }
                    else
                    {
                        PCProjectCostAnalysisItem item = (PCProjectCostAnalysisItem)PCNProjAnalysisCoord.ProjectAnalysisItems.AddNew();
                        item.Project = project;
                        item.ProjectCostItem = projCostItem;
                        item.Quantity = projData.Quantity;
                        item.GoodsValue =  projData.Value;
                        item.Validate();
                    }
                }
            }

        }
        /// <summary>
        /// Lowers nominal lines for items whose order line carries a project, using the snapshot in
        /// OrderNomItems and the flags in OrderHasProject.
        /// </summary>
        public static void DecreaseProjNominals(TradingNotificationInstrument Instrument)
        {
            int it = 0;


            foreach (NominalItem norditem in OrderNomItems)
            {
                // Pairs the snapshot's nominal items with the match flags by index. This assumes
                // each posted nominal line corresponds to one matched order item in the same
                // order; lines added after them (additional charge, balancing) have no flag and
                // no project. Only the first nominal line with an equal specification is reduced.
                if (it < OrderHasProject.Count && OrderHasProject[it])
                {
                    for (int i = 0; i < Instrument.NominalAnalysisItems.Count; i++)
                    {
                        if (norditem.NominalSpecification == Instrument.NominalAnalysisItems[i].NominalSpecification)
                        {
                            // For example, a flagged snapshot line of 200 against an instrument
                            // line of 350 with the same specification leaves 150.
                            Instrument.NominalAnalysisItems[i].Amount = Instrument.NominalAnalysisItems[i].Amount - norditem.Amount;
                            break;
                        }
                    }
                }
                it++;
            }
        }

        /// <summary>
        /// For each project line with a positive GRN number, finds the selected invoiceable items
        /// with the same document number and print sequence. It then subtracts the line's Value
        /// from every nominal line whose specification InstanceID matches, not only the first.
        /// </summary>
        public static void DecreaseGRNNominals(List<ProjectData> ProjDataLines, POPMatchInvCredCoordinator popMatchInvCredCoordinator)
        {

            try
            {
                foreach (var itemline in ProjDataLines)
                    {
                        // int.Parse throws on an empty or non-numeric GRN. The catch below turns
                        // this into "Decreasing Nominals failed".
                        if (int.Parse(itemline.GRNNumber) > 0)
                        {
                            for (int i = 0; i < popMatchInvCredCoordinator.InvCredItems.Count; i++)
                            {
                                if (popMatchInvCredCoordinator.InvCredItems[i].IsSelected)
                                    if (popMatchInvCredCoordinator.InvCredItems[i].POPOrderReturnLine.PrintSequenceNumber.ToString() == itemline.OrderLineNumber)
                                        if (popMatchInvCredCoordinator.InvCredItems[i].DocumentNo == itemline.OrderNumber)
                                        {
                                            for (int j = 0; j < tradingNotificationInstrument.NominalAnalysisItems.Count; j++)
                                            {

                                                // Compares the line's nominal specification ID with
                                                // that of the analysis item's specification.
                                                if (popMatchInvCredCoordinator.InvCredItems[i].LineNominalSpecification.InstanceID == tradingNotificationInstrument.NominalAnalysisItems[j].NominalSpecification.InstanceID)
                                                {
                                                    // For example, a line value of 40 against two
                                                    // analysis lines with the same specification ID
                                                    // lowers each of them by 40.
                                                    tradingNotificationInstrument.NominalAnalysisItems[j].Amount = tradingNotificationInstrument.NominalAnalysisItems[j].Amount - itemline.Value;
                                                }
                                            }
                                        }
                            }
                        }
                    }
            }

            catch (Exception e)

            {
                Log.LogMessage("Decreasing Nominals Failed");
                Log.LogMessage(Log.ExceptionToString(e, IniValues.LogLevel));

                throw new System.Exception("Decreasing Nominals failed");
            }

        }

        /// <summary>
        /// Reports whether the supplier account already holds a posted entry with this instrument
        /// number, gross value and date. The gross value is goods plus additional charge plus tax
        /// from the XML header.
        /// </summary>
        private static bool alreadyPosted(Supplier Supplier, V1XMLData V1XMLData)
        {
            PostedPurchaseAccountEntries postedEntries;


            //Check if already posted.
            postedEntries = (PostedPurchaseAccountEntries)Supplier.SupplierAccount.PostedEntries;
            // The first Find runs with only the entry type and instrument number filters. The
            // second Find below runs after the value and date filters are added.
            postedEntries.Query.Filters.Add(new Filter("EntryType", 4L));
            postedEntries.Query.Filters.Add(new Filter("InstrumentNo", V1XMLData.InvCredNumber));
            postedEntries.Find();

            postedEntries.Query.Filters.Add(new Filter("DocumentGrossValue", V1XMLData.InvCredGoodsValue + V1XMLData.AddCharge + V1XMLData.InvCredTaxValue));
            CultureInfo culture = new CultureInfo("en-GB");
            // The date is parsed day-first with en-GB, as in PostAndMatchInvoice, so both read
            // InvCredDate the same way.
            DateTime transaction_date = Convert.ToDateTime(V1XMLData.InvCredDate, culture);
            postedEntries.Query.Filters.Add(new Filter("InstrumentDate", transaction_date));
            postedEntries.Find();


            PostedPurchaseAccountEntry postedEntry = postedEntries.First;
            // Any matching entry counts as already posted. No matching entry returns false.
            if (postedEntry == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Adds one nominal line for Amount, coded from the AC, CC and Dept strings. No narrative
        /// is set here.
        /// </summary>
        private static void ApplyAddAnalysis(TradingNotificationInstrument Instrument, Decimal Amount, string AC, string CC, string Dept)
        {
            NominalAnalysisItem item = Instrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;
            item.NominalSpecification = NominalSpecificationFactory.Factory.CreateNew(AC, CC, Dept);
            item.Amount = Amount;
        }
        /// <summary>
        /// Appends nominal lines and tax lines to the instrument from the given lists. A null
        /// narrative becomes a single space.
        /// </summary>
        private static void ApplyAnalysis(TradingNotificationInstrument Instrument, List<NominalItem> NominalItems, List<TaxItem> TaxItems)
        {
            
            foreach (NominalItem NomItem in NominalItems)
            {
                NominalAnalysisItem item = Instrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;
                item.NominalSpecification = NomItem.NominalSpecification;
                if(NomItem.Narrative != null)
                {
                    item.Narrative = NomItem.Narrative;
                }
                else
                {
                    item.Narrative = " ";
                }
                item.Amount = NomItem.Amount;
            }

            foreach (TaxItem taxline in TaxItems)
            {
                TaxAnalysisItem item = Instrument.TaxAnalysisItems.AddNew() as TaxAnalysisItem;
                item.TaxCode = taxline.TaxCode;
                item.Goods = taxline.GoodsAmount;
                item.TaxAmount = taxline.TaxAmount;
                
            }

        }
        /// <summary>
        /// Registers seven Sage exception types as allowable warnings for this coordinator only.
        /// Each later Sage call on it treats these as warnings rather than errors.
        /// </summary>
        public static void ExceptionsOff(POPMatchInvCredCoordinator popMatchInvCredCoordinator)
        {

            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20541Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20540Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20451Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20523Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex21134Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20450Exception));
            Application.AllowableWarnings.Add(popMatchInvCredCoordinator, typeof(Sage.Accounting.Exceptions.Ex20522Exception));


        }
        /// <summary>
        /// Fetches a supplier by its trimmed reference. When none is found, or the reference is
        /// null, the error is logged and null is returned instead of thrown.
        /// </summary>
        public static Supplier GetSupplier(string SupplierRef)
        {
            Supplier supp = null;
            try
            {
                supp = SupplierFactory.Factory.Fetch(SupplierRef.Trim());
                if (supp == null) throw new System.Exception("Did not find the Supplier");
                    
                
            }
            catch (Exception e)
            {
                Log.LogMessage(Log.ExceptionToString(e, IniValues.LogLevel));
            }

            return supp;
        }
        /// <summary>
        /// Selects the GRN lines of a non-charge item whose GRN number and order line print
        /// sequence match the XML line. A charge line, detected through the text of LineType, is
        /// left untouched.
        /// </summary>
        public static void GetGRNItem(POPInvCredItem Invoiceableitem, DbCInvoiceLine XMLTranLine)
        {
            POPReceiptReturnLine grnLine = new POPReceiptReturnLine();

            // don't do with charges!

            if (Invoiceableitem.LineType.ToString() != "EnumLineTypeCharge")
            {

                // get the matching line
                foreach (POPMatchInvCredGRNLine itemLine in Invoiceableitem.GRNLines)
                {
                    // The same POPReceiptReturnLine object is re-read for each GRN line, so it
                    // always reflects the current one.
                    grnLine.Read(itemLine.POPReceiptReturnLineID);
                    if (itemLine.GRNNo == XMLTranLine.GRN)
                    {
                        if (grnLine.POPOrderReturnLine.PrintSequenceNumber.ToString() == XMLTranLine.LineNo.Trim())
                        {
                            itemLine.IsSelected = true;
                            Log.AddLog("Transaction (XML) Line Quantity: " + XMLTranLine.Quantity);
                            Log.AddLog("GRN Line Quantity: " + itemLine.ReceiptReturnQuantity);
                            // Invoices no more than was received. For example, XML quantity 5
                            // against a receipt of 3 gives 3. Several GRN lines can be selected if
                            // more than one matches.
                            itemLine.LineUnitQuantity = Math.Min(XMLTranLine.Quantity, itemLine.ReceiptReturnQuantity);
                        }
                    }
                }
            }



        }
    }
}
