    /*
     * Posts purchase ledger invoices and credit notes that are not matched to orders. Each public
     * method builds a new instrument from the header values and copies the nominal and tax lines
     * onto it through ApplyAnalysis. It then adds one project cost analysis item per ProjectItem,
     * after finding the project and a cost item that belongs to it. The instrument is saved in a
     * PersistentObjectTransaction only when every project line found its cost item. The method
     * then returns the posted entry's URN as text, or an empty string. An unknown project code, or
     * an item ID with no cost items at all, throws instead.
     */
    using System;
    using System.Collections.Generic;

    using Sage.Accounting;
    using Sage.Accounting.AccountsCommon;
    using Sage.Accounting.AccountsModuleAPI;
    using Sage.Accounting.BankAccountCommon;
    using Sage.Accounting.Cashbook;
    using Sage.Accounting.CashManagement;
    using Sage.Accounting.CashManagementSuppliers;
    using Sage.Accounting.Common;
    using Sage.Accounting.Exceptions;
    using Sage.Accounting.PurchaseLedger;
    using Sage.Accounting.SagasManager;
    using Sage.Accounting.SagasManager.TaskReport.Constants.StatusStrings;
    using Sage.Accounting.TaxModule;
    using Sage.Accounting.Trade;
    using Sage.Accounting.Trade.Reports;
    using Sage.Accounting.UOMWizard;
    using Sage.Accounting.VersioningModule;
    using Sage.Accounting.TradeLedger;
    using Sage.Common.Collections.Generic;
    using Sage.Common.DataAccess;
    using Sage.Common.Expressions.Nodes;
    using Sage.Common.Hosting;
    using Sage.Common.ObjectTransport.Client;
    using Sage.ObjectStore;
    using V1Sage200InvoiceUpload.Feedback;
    using Sage.Accounting.ProjectCosting.Integration;
    using Sage.Accounting.ProjectCosting;

namespace V1Sage200InvoiceUpload.Upload
{
public static class PLHelper
{
  /// <summary>
  /// Returns the posted URN as text, or "" when some project line found no cost item in its
  /// project; in that case nothing is saved.
  /// </summary>
  public static string PostNonPOPCredit(Supplier Supplier,
                                        DateTime TransactionDate, 
                                        string Reference1,
                                        string Reference2,
                                        decimal Value, 
                                        decimal TaxValue, 
                                        decimal SettlementDiscount,
                                        decimal ExchangeRate,
                                        List<V1Sage200InvoiceUpload.TempObjects.NominalItem> NominalItems,
                                        List<V1Sage200InvoiceUpload.TempObjects.TaxItem> TaxItems,
                                        decimal EarlySettleTax,
                                        List<V1Sage200InvoiceUpload.TempObjects.ProjectItem> V1ProjItems)
  {
    PurchaseCreditNoteInstrument Credit = PurchaseCreditNoteInstrumentFactory.Factory.CreateNew();
    // Counts project lines that were filled in. Each line adds at most one because of the break
    // below, so the count can only reach V1ProjItems.Count when every line matched.
    int counter = 0;
    // Both suppress flags are set before anything else, so the credit can be saved for a supplier
    // whose account is over its limit or on hold.
    Credit.SuppressExceedsCreditLimitException = true;
    Credit.SuppressInvCredAccountOnHoldException = true; 
    Credit.Supplier = Supplier;
    Credit.InstrumentDate = TransactionDate;
    Credit.InstrumentNo = Reference1;
    Credit.SecondReferenceNo = Reference2;
    Credit.NetValue = Value;
    Credit.TaxValue = TaxValue;
    Credit.Queried = IniValues.QueryFlag;
    // The credit sets the rate through CurrencyToRate, while the invoice path sets ExchangeRate.
    Credit.DocumentToBaseCurrencyRate.CurrencyToRate = ExchangeRate;
    // Any nonzero discount, negative included, copies the supplier's discount days and percent.
    // TaxValue is then replaced by EarlySettleTax, overriding the value set above.
    if(SettlementDiscount != 0)
    {
        Credit.DiscountDays = Supplier.EarlySettlementDiscountDays;
        Credit.DiscountPercent = Supplier.EarlySettlementDiscountPercent;
        Credit.DiscountValue = SettlementDiscount;
        Credit.TaxValue = EarlySettleTax;
    }
    // Nominal and tax lines go on first; the project analysis below is attached to the same
    // instrument.
    ApplyAnalysis(Credit, NominalItems, TaxItems);
      // Add the project items
    if (V1ProjItems.Count > 0)
    {
        // The coordinator ties the project analysis items to this credit, and its heading is the
        // credit's own reference.
        PCProjectPurchaseCreditNoteAnalysisCoordinator ProjectCoordinator = PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory.Factory.CreateNew(Credit);
        ProjectCoordinator.UseDetails = true;
        ProjectCoordinator.TransactionAnalysisHeading = Credit.InstrumentNo;

        PCProjectItem ThisProjectItem;
        PCProjectCostAnalysisItem AnalysisItem;

        foreach (V1Sage200InvoiceUpload.TempObjects.ProjectItem V1ProjItem in V1ProjItems)
        {
            // The analysis item is added before the project is checked, so each project line gets
            // its own item in list order.
            AnalysisItem = (PCProjectCostAnalysisItem)ProjectCoordinator.ProjectAnalysisItems.AddNew();
            var ThisProject = PCProjectFactory.Factory.Fetch(V1ProjItem.ProjectCode);
            // A missing project aborts the whole posting by throwing, rather than being counted as
            // an unmatched line.
            if (ThisProject == null) 
            {
                throw new Exception("Did not find the project " + V1ProjItem.ProjectCode);
            }
            ThisProjectItem = PCProjectFactory.Factory.Fetch(V1ProjItem.ProjectCode);
            PCProjectCostItems ThesePCProjItems = PCProjectCostItemsFactory.Factory.CreateNew();
            // Fetches every cost item whose PCProjectItemID equals ItemId. These can belong to
            // several projects, so the loop below picks the first one in the named project.
            ThesePCProjItems.Query.Filters.Add(new Filter("PCProjectItemID", V1ProjItem.ItemId));
            ThesePCProjItems.Find();
            // No cost items at all with that ID throws. Cost items that exist only in other
            // projects are treated differently: the line is left unfilled and counter stays short.
            if (ThesePCProjItems.Count == 0) { throw new Exception("Did not find any project items " + V1ProjItem.ItemId.ToString()); }
            foreach (PCProjectCostItem ThisCostItem in ThesePCProjItems)
            {
                if (ThisCostItem.GetProject().Code == V1ProjItem.ProjectCode)
                {
                    AnalysisItem.Project = (PCProject)ThisProjectItem;
                    AnalysisItem.ProjectCostItem = ThisCostItem;
                    AnalysisItem.Quantity = V1ProjItem.ProjectQty;
                    AnalysisItem.GoodsValue = V1ProjItem.ProjectAmount;
                    // The tax code text is parsed as a short, so "1" fetches tax code 1.
                    // Non-numeric text throws a FormatException and ends the posting.
                    AnalysisItem.TaxCode = TaxCodeFactory.Factory.FetchTaxCodeWithCode(Convert.ToInt16(V1ProjItem.ProjectTaxCode));
                    // Each item is validated as soon as it is filled, so a bad line fails here
                    // before anything is saved.
                    AnalysisItem.Validate();
                    counter = counter + 1;
                    break;
                }
            }
        }
    }

    // With no project lines both sides are zero, so a purely nominal credit is always saved.
    if (counter == V1ProjItems.Count) //They all matched as they should
    {
        using (PersistentObjectTransaction Trans = new PersistentObjectTransaction())
        {
            // Commit is reached only if Update returns normally; an exception from Update leaves
            // through the using block without committing.
            Credit.Update();
            Trans.Commit();
        }
        // The URN is read from the posted entry after the commit, logged, and returned as the
        // caller's success marker.
        Log.LogMessage(Credit.ActualPostedAccountEntry.URN.ToString());
        return Credit.ActualPostedAccountEntry.URN.ToString();
    }
    else
    {
        // The empty string is not numeric, so ProcessXML files the source XML as failed.
        Console.WriteLine("Did not match project item(s)");
        return "";
    }

  }

    /// <summary>
    /// Follows the same steps as PostNonPOPCredit, with these differences: the discount applies
    /// only when it is greater than zero, the rate is set through ExchangeRate, Queried is set just
    /// before Update, and the URN is returned from inside the transaction block.
    /// </summary>
    public static string PostNonPOPInvoice(Supplier Supplier, 
                                           DateTime TransactionDate, 
                                           string Reference1,
                                           string Reference2,
                                           decimal Value, 
                                           decimal TaxValue, 
                                           decimal SettlementDiscount,
                                           decimal ExchangeRate,
                                           List<V1Sage200InvoiceUpload.TempObjects.NominalItem> NominalItems,
                                           List<V1Sage200InvoiceUpload.TempObjects.TaxItem> TaxItems,
                                           decimal EarlySettleTax,
                                           List<V1Sage200InvoiceUpload.TempObjects.ProjectItem> V1ProjItems)
    {
        // ItemIndex numbers only the matched lines in the console trace; Counter is the value
        // checked before saving.
        int ItemIndex = 0;
        int Counter = 0;
        PurchaseInvoiceInstrument Invoice = PurchaseInvoiceInstrumentFactory.Factory.CreateNew();
        Invoice.SuppressExceedsCreditLimitException = true;
        Invoice.SuppressInvCredAccountOnHoldException = true; 
        Invoice.Supplier = Supplier;
        Invoice.InstrumentDate = TransactionDate;
        Invoice.InstrumentNo = Reference1;
        Invoice.SecondReferenceNo = Reference2;
        Invoice.NetValue = Value;
        Invoice.TaxValue = TaxValue;
        Invoice.DocumentToBaseCurrencyRate.ExchangeRate = ExchangeRate;
        if(SettlementDiscount > 0)
        {
            Invoice.DiscountDays = Supplier.EarlySettlementDiscountDays;
            Invoice.DiscountPercent = Supplier.EarlySettlementDiscountPercent;
            Invoice.DiscountValue = SettlementDiscount;
            Invoice.TaxValue = EarlySettleTax;
        }
        
        ApplyAnalysis(Invoice, NominalItems, TaxItems);

        if (V1ProjItems.Count > 0)
        {
            Counter = 0;
            // Unlike the credit path, this uses the purchase invoice coordinator factory, bound to
            // this invoice.
            PCProjectPurchaseInvoiceAnalysisCoordinator ProjectCoordinator = PCProjectPurchaseInvoiceAnalysisCoordinatorFactory.Factory.CreateNew(Invoice);
            ProjectCoordinator.UseDetails = true;
            ProjectCoordinator.TransactionAnalysisHeading = Invoice.InstrumentNo;

                PCProjectItem ThisProjectItem;
                PCProjectCostAnalysisItem AnalysisItem;

                foreach (V1Sage200InvoiceUpload.TempObjects.ProjectItem V1ProjItem in V1ProjItems)
                {
                    AnalysisItem = (PCProjectCostAnalysisItem)ProjectCoordinator.ProjectAnalysisItems.AddNew();
                    var ThisProject = PCProjectFactory.Factory.Fetch(V1ProjItem.ProjectCode);
                    if (ThisProject == null)
                    {
                        throw new Exception("Did not find the project " + V1ProjItem.ProjectCode);
                    }
                    Console.WriteLine("About to get the items where ItemID = " + V1ProjItem.ItemId.ToString());

                    ThisProjectItem = PCProjectFactory.Factory.Fetch(V1ProjItem.ProjectCode);
                    PCProjectCostItems ThesePCProjItems = PCProjectCostItemsFactory.Factory.CreateNew();
                    ThesePCProjItems.Query.Filters.Add(new Filter("PCProjectItemID", V1ProjItem.ItemId));
                    ThesePCProjItems.Find();
                    // Throws when no cost item carries the ID; a cost item in another project only
                    // causes the skip below.
                    if (ThesePCProjItems.Count == 0) { throw new Exception("Did not find project items for " + V1ProjItem.ItemId.ToString()); }
                    // As on the credit path, only a cost item belonging to the named project is
                    // used. If none matches, the line is not counted and the count check below
                    // stops the posting.
                    PCProjectCostItem ThisCostItem = null;
                    foreach (PCProjectCostItem CostItem in ThesePCProjItems)
                        if (CostItem.GetProject().Code == V1ProjItem.ProjectCode) { ThisCostItem = CostItem; break; }
                    if (ThisCostItem == null) continue;
                    // Traces the chosen cost item's title, project code and project item ID to the
                    // console before it is applied.
                    Console.WriteLine("Code " + ItemIndex.ToString() + " = " + ThisCostItem.Title + ":" + ThisCostItem.GetProject().Code + ":" + ThisCostItem.GetProject().PCProjectItemID.ToString() + ":");
                    ItemIndex = ItemIndex + 1;
                    AnalysisItem.Project = (PCProject)ThisProjectItem;
                    AnalysisItem.ProjectCostItem = ThisCostItem;
                    AnalysisItem.Quantity = V1ProjItem.ProjectQty;
                    AnalysisItem.GoodsValue = V1ProjItem.ProjectAmount;
                    // As on the credit path, ProjectTaxCode must parse as a short, or the
                    // FormatException ends the posting.
                    AnalysisItem.TaxCode = TaxCodeFactory.Factory.FetchTaxCodeWithCode(Convert.ToInt16(V1ProjItem.ProjectTaxCode));
                    AnalysisItem.Validate();
                    Counter = Counter + 1;
                }
        }

        // Equality means every project line was filled; zero project lines also passes.
        if (Counter == V1ProjItems.Count) //They all matched as they should
        {
            using (PersistentObjectTransaction Trans = new PersistentObjectTransaction())
            {
                Invoice.Queried = IniValues.QueryFlag;
                Invoice.Update();
                Trans.Commit();
                // Returning inside the using block disposes the transaction after the commit and
                // URN read.
                return Invoice.ActualPostedAccountEntry.URN.ToString();
            }
        }
        else
        {
            Console.WriteLine("Did not find a specified project item");
            return "";
        }
    }

      static void ApplyAnalysis(TradingNotificationInstrument Instrument, List<V1Sage200InvoiceUpload.TempObjects.NominalItem> NominalItems, List<V1Sage200InvoiceUpload.TempObjects.TaxItem> TaxItems)
    {
      NominalAnalysisItem NominalItem;
      TaxAnalysisItem TaxItem;

      bool firstItem = true;
      
      foreach (V1Sage200InvoiceUpload.TempObjects.NominalItem ni in NominalItems)
      {
        if(firstItem)
          NominalItem = (NominalAnalysisItem)Instrument.NominalAnalysisItems[0];
        else
          NominalItem = Instrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;

        NominalItem.NominalSpecification = ni.NominalSpecification;
        NominalItem.Amount = ni.Amount;
        // A blank narrative is set to a single space so that a previously entered
        // narrative is not carried over onto this line
        if(ni.Narrative != null )
        {
            NominalItem.Narrative = ni.Narrative;
        }
        else
        {
            NominalItem.Narrative = " ";
        }
        NominalItem.Amount = ni.Amount;
        firstItem = false;
      }

      // Reset so the tax list also starts by overwriting the tax line already at index 0.
      firstItem = true;

      foreach (V1Sage200InvoiceUpload.TempObjects.TaxItem ti in TaxItems)
      {
        if(firstItem)
          TaxItem = (TaxAnalysisItem)Instrument.TaxAnalysisItems[0];
        else
          TaxItem = Instrument.TaxAnalysisItems.AddNew() as TaxAnalysisItem;

        TaxItem.TaxCode = ti.TaxCode;
        // Goods and tax amounts are copied separately; nothing here checks that they agree with
        // the header TaxValue.
        TaxItem.Goods = ti.GoodsAmount;
        TaxItem.TaxAmount = ti.TaxAmount;
        firstItem = false;
    }
    }
}
}
