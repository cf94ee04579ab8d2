/*
 * Program looks up the screen name given on its command line in Table and calls that builder with
 * a new Screen before Load runs and the form is shown. Each builder binds objects from the company
 * data (mostly the first supplier, customer or order), adds the named controls its amendment looks
 * up, and may replace Save or Load. It then returns the amendment made on the screen's
 * AmendableForm. EntryScreen and NewOrder give a Save that updates the record and puts a new
 * document in its place, and Fill supplies the purchase documents' field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.NominalLedger.Views;
using Sage.Accounting.POP;
using Sage.Accounting.POP.Views;
using Sage.Accounting.ProjectCosting;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.SOP.Views;
using Sage.Accounting.TradeLedger;
using V1ScreenMods.NominalLedger;
using V1ScreenMods.POP;
using V1ScreenMods.ProjectCosting;
using V1ScreenMods.PurchaseLedger;
using V1ScreenMods.SalesLedger;
using V1ScreenMods.SOP;
using V1ScreenMods.StockControl;
using V1ScreenMods.Tofindini;
using CList = Sage.Common.Controls.List;
using Grid = Sage.ObjectStore.Controls.Grid;
using OList = Sage.ObjectStore.Controls.List;

namespace ScreenHost
{
    /// <summary>
    /// The screens, by the name of the amendment class the host creates on each: what each screen
    /// binds and lists from the company data, and what its save does where that is more than saving
    /// the bound objects.
    /// </summary>
    public static class Screens
    {
        /// <summary>
        /// The keys are also the screen list that Program prints in its usage text. Each builder
        /// binds and adds its controls before it creates the amendment, so they are already on the
        /// screen when the amendment is constructed.
        /// </summary>
        public static readonly Dictionary<string, Func<Screen, object>> Table = new Dictionary<string, Func<Screen, object>>
        {
            // purchase and nominal ledger
            ["PLTransactionEnq"] = s =>
            {
                // The enquiry for the first supplier is the record. Its Entries fill the Current
                // tab and its ArchivedEntries fill the Historic tab.
                var enquiry = new Sage.Accounting.PurchaseLedger.TransactionEnquiryCoordinator(new Suppliers().First);
                s.Bind(enquiry);
                var tabs = s.Tabs("transactionTabControl", "Current", "Historic");
                // The grids sit on tab pages, not in the body, but Screen.Find searches child
                // controls too, so they are still found by name.
                s.Rows<Grid>(tabs.TabPages[0], "postedTransGrid", enquiry.Entries, "URN", "EntryTypeString", "InstrumentNo", "InstrumentDate");
                s.Rows<OList>(tabs.TabPages[1], "historicalTransList", enquiry.ArchivedEntries, "URN", "InstrumentNo", "InstrumentDate");
                return new PLTransactionEnq(s.Amendable);
            },
            ["SupplierEnq"] = s => { s.Bind(new Suppliers().First); return new SupplierEnq(s.Amendable); },
            ["SupplierMaint"] = s => { s.Bind(new Suppliers().First); return new SupplierMaint(s.Amendable); },
            ["NominalTransactionEnq"] = s =>
            {
                // Nothing is bound, so Program's Select raises no NewBusinessObjectSelected for
                // this screen.
                s.Rows<CList>(null, "currenttransactionsList", new NominalAccountPostedViews(), "URN", "Source", "Reference", "InstrumentDate");
                s.Rows<CList>(null, "historicaltransactionsList", new NominalAccountDeletedViews(), "URN", "Source", "Reference", "InstrumentDate");
                return new NominalTransactionEnq(s.Amendable);
            },

            ["PurchaseInvoice"] = s => { EntryScreen(s, () => Fill(PurchaseInvoiceInstrumentFactory.Factory.CreateNew())); return new PurchaseInvoice(s.Amendable, "Invoice"); },
            ["PurchaseCreditNote"] = s => { EntryScreen(s, () => Fill(PurchaseCreditNoteInstrumentFactory.Factory.CreateNew())); return new PurchaseInvoice(s.Amendable, "Credit"); },
            ["BatchPurchaseInvoice"] = s => { EntryScreen(s, () => Fill(PurchaseInvoiceInstrumentFactory.Factory.CreateNew())); return new BatchPurchaseInvoice(s.Amendable, "Invoice"); },
            ["BatchPurchaseCreditNote"] = s => { EntryScreen(s, () => Fill(PurchaseCreditNoteInstrumentFactory.Factory.CreateNew())); return new BatchPurchaseInvoice(s.Amendable, "Credit"); },
            ["PurchaseBatchTransactionManager"] = s =>
            {
                // The batch holds one invoice and one credit note. The list shows the trade
                // instrument of each batch item, and Save is replaced so that saving commits the
                // batch.
                var batch = new PurchaseBatchCoordinator();
                batch.Add(Fill(PurchaseInvoiceInstrumentFactory.Factory.CreateNew()));
                batch.Add(Fill(PurchaseCreditNoteInstrumentFactory.Factory.CreateNew()));
                s.Bind(batch);
                // Fill enumerates the rows at once, so the list shows the two items as they were
                // when the screen was built.
                s.Rows<OList>(null, "batchHeadersList", batch.Batch.BatchItems.Select(i => i.TradeInstrument), "InstrumentNo", "NetValue");
                s.Save = batch.Commit;
                return new PurchaseBatchTransactionManager(s.Amendable);
            },

            // purchase orders
            ["AddPurchaseOrder"] = s =>
            {
                // The order is for the first supplier, dated today, with one line for one desk at
                // 150 to nominal 7500.
                var order = new POPOrder { Supplier = new Suppliers().First, DocumentDate = DateTime.Today };
                order.Lines.Add(new POPStandardItemLine { ItemCode = "DESK/1", ItemDescription = "Desk", LineQuantity = 1, UnitBuyingPrice = 150, NominalAccount = "7500" });
                // The supplier is bound first, so it is the record that Select raises. The order
                // is second.
                s.Bind(order.Supplier, order);
                s.Save = () => { order.ResetDocumentNo(); order.Update(); };
                return new AddPurchaseOrder(s.Amendable);
            },
            ["POPGRN"] = s => { s.Bind(new POPReceiptReturnAdjustment(new POPOrders().Last())); return new POPGRN(s.Amendable); },
            ["AmendGoodsReceived"] = s =>
            {
                // Each goods received document is wrapped in an amend item, whose GRNDocumentNo
                // and DocumentDate become the columns.
                s.Rows<Grid>(null, "grid", new POPReceiptReturns().Select(l => new POPAmendReceiptReturnItem(l)), "GRNDocumentNo", "DocumentDate");
                return new AmendGoodsReceived(s.Amendable);
            },
            ["DeliveryDespatchHistory"] = s => { s.Rows<OList>(null, "list", new POPReceiptReturnViews(), "DocumentNo", "DocumentDate"); return new DeliveryDespatchHistory(s.Amendable); },
            ["AmendPurchaseOrderDetails"] = s => { POPOrder o = new POPOrders().First; s.Bind(o.Supplier, new POPOrderReturn(o)); return new AmendPurchaseOrderDetails(s.Amendable); },
            ["PopOrderDetails"] = s => { POPOrder o = new POPOrders().First; s.Bind(o.Supplier, new POPOrderReturn(o)); return new PopOrderDetails(s.Amendable); },
            ["ViewPurchaseOrder"] = s =>
            {
                // Changing the tab refills the same list: page 0 with current orders and any other
                // page with archived orders.
                var tabs = s.Tabs("tabControl", "Current Orders", "Archived Orders");
                var list = s.Rows<OList>(null, "list", new POPOrders().Select(o => new POPOrderItemView(o)), "DocumentNo", "DocumentDate");
                // The cast to object gives both branches of the conditional a common sequence
                // type. Fill reads the columns by property name, so both view types need
                // DocumentNo and DocumentDate, or GetProperty returns null and Fill throws.
                tabs.SelectedIndexChanged += (o, e) => s.Fill(list, tabs.SelectedIndex == 0 ? new POPOrders().Select(x => (object)new POPOrderItemView(x)) : new ArchivedPOPOrders().Select(x => new POPArchivedOrderItemView(x)));
                return new ViewPurchaseOrder(s.Amendable);
            },
            ["PopHistoryTrans"] = s => { s.Rows<CList>(null, "list", new POPInvoiceCreditLines(), "POPInvoiceCreditNo", "InvoiceCreditDate"); return new PopHistoryTrans(s.Amendable); },

            // sales ledger and sales orders
            ["CustomerEnq"] = s => { s.Bind(new Customers().First); return new CustomerEnq(s.Amendable); },
            ["CustomerMaint"] = s => { s.Bind(new Customers().First); return new CustomerMaint(s.Amendable); },
            ["SalesTransactionEnq"] = s =>
            {
                // Unlike the purchase enquiry, this screen has one grid of posted entries and no
                // tabs.
                var enquiry = new Sage.Accounting.SalesLedger.TransactionEnquiryCoordinator(new Customers().First);
                s.Bind(enquiry);
                s.Rows<Grid>(null, "postedTransGrid", enquiry.Entries, "URN", "EntryTypeString", "InstrumentNo", "InstrumentDate");
                return new SalesTransactionEnq(s.Amendable);
            },
            ["SOPAmendOrderDetails"] = s =>
            {
                // the fields are bound to the screen's order, which shows the chosen order once the screen is up
                SOPOrder chosen = new SOPOrders().First, order = new SOPOrder();
                // The chosen order's customer is the record, and the new, empty order is the one
                // the fields are bound to.
                s.Bind(chosen.Customer, order);
                var number = s.Add<Sage.Common.Controls.MaskedTextBox>(null, "orderNoMaskedTextBox");
                var date = s.Add<Sage.ObjectStore.Controls.DatePicker>(null, "documentDatePicker");
                number.DataBindings.Add("Text", order, "DocumentNo");
                date.DataBindings.Add("Value", order, "DocumentDate");
                s.Load = () =>
                {
                    // Load runs after the amendment is created and before the form is shown. It
                    // copies the number, date and customer reference of the chosen order into the
                    // bound order.
                    order.DocumentNo = chosen.DocumentNo; order.DocumentDate = chosen.DocumentDate; order.CustomerReference = chosen.CustomerReference;
                    // ReadValue pushes the copied values into the two controls so that they show
                    // them.
                    number.DataBindings[0].ReadValue(); date.DataBindings[0].ReadValue();
                };
                return new SOPAmendOrderDetails(s.Amendable);
            },
            ["SOPViewOrderDetails"] = s => { SOPOrder order = new SOPOrders().First; s.Bind(order.Customer, order); return new SOPViewOrderDetails(s.Amendable); },
            ["SOPAmendReturnDetails"] = s => { SOPReturn r = new SOPReturns().First; s.Bind(r.Customer, r); return new SOPAmendReturnDetails(s.Amendable); },
            ["SOPEnterNewOrderFull"] = s => { NewOrder(s); return new SOPEnterNewOrderFull(s.Amendable); },
            ["SOPEnterNewOrderRapid"] = s => { NewOrder(s); return new SOPEnterNewOrderRapid(s.Amendable); },
            ["SOPConfirmDespatch"] = s =>
            {
                // The receipt carries only the first order's number. SOPConfirmDespatch's EndSave
                // reads this receipt back from BoundObjects[0] and prints against its DocumentNo.
                s.Bind(new SOPDespatchReceipt { OrderNo = new SOPOrders().First.DocumentNo });
                return new SOPConfirmDespatch(s.Amendable);
            },
            ["SOPDespatchHistory"] = s =>
            {
                // This screen and the next two wrap the same despatch receipts in different item
                // views under the list names their amendments look for.
                s.Rows<CList>(null, "list", new SOPDespatchReceipts().Select(r => new SOPOrderDespatchReceiptItemView(r)), "DespatchReceiptNo");
                return new SOPDespatchHistory(s.Amendable);
            },
            ["SOPAmendDespatch"] = s =>
            {
                s.Rows<OList>(null, "stockList", new SOPDespatchReceipts().Select(r => new SOPDespatchReceiptItemView(r)), "DespatchReceiptNo");
                return new SOPAmendDespatch(s.Amendable);
            },
            ["SOPAmendDespatchHistory"] = s =>
            {
                s.Rows<Grid>(null, "grid", new SOPDespatchReceipts().Select(r => new SOPAmendDespatchItem(r)), "DespatchNoteNo");
                return new SOPAmendDespatchHistory(s.Amendable);
            },

            // project costing, stock, company
            ["PCCostTransEnquiry"] = s =>
            {
                // Cost and revenue enquiries use the same list name and differ only in which
                // transaction views fill it.
                s.Rows<CList>(null, "transactionEnquiryResultList", new PCCostTransactionViews(), "TransactionType", "URN", "TransactionDate");
                return new PCCostTransEnquiry(s.Amendable);
            },
            ["PCRevTransEnquiry"] = s =>
            {
                s.Rows<CList>(null, "transactionEnquiryResultList", new PCRevenueTransactionViews(), "TransactionType", "URN", "TransactionDate");
                return new PCRevTransEnquiry(s.Amendable);
            },
            ["ViewItemBalancesForm"] = s => new ViewItemBalancesForm(s.Amendable),
            ["ViewItemDetails"] = s => new ViewItemDetails(s.Amendable),
            ["CompanyDetails"] = s => new CompanyDetails(s.Amendable),
        };

        /// <summary>An entry screen: after each save it starts the next document.</summary>
        static void EntryScreen(Screen s, Func<TradingNotificationInstrument> next)
        {
            // The button's click handler reads the screen's Save field when clicked. The Save set
            // below therefore applies to this button and to the saveButton made by the
            // constructor.
            s.SaveButton("saveRetainButton", "Save and retain");
            // next runs once here for the first document, and once after each save.
            s.Bind(next());
            // A click updates the document, replaces slot 0 with a new one and then raises
            // EndSave. By the time EndSave is raised, BoundObjects[0] already holds the new,
            // unsaved document.
            s.Save = () => { ((TradingNotificationInstrument)s.Amendable.BoundObjects[0]).Update(); s.Amendable.BoundObjects[0] = next(); };
        }

        /// <summary>The document a user enters: the first supplier's, for 100.00 to nominal 5000.</summary>
        static T Fill<T>(T document) where T : TradingNotificationInstrument
        {
            // The suppliers are queried again on every call, and the first one is taken each time.
            document.Supplier = new Suppliers().First;
            // The number comes from the time of day, so a document filled at 14:05:09 gets
            // "SCR-140509". Two documents filled in the same second, as the two in the batch
            // screen can be, get the same number.
            document.InstrumentNo = "SCR-" + DateTime.Now.ToString("HHmmss");
            document.InstrumentDate = DateTime.Today;
            // The net value and the first analysis item's amount are both 100, so the whole net is
            // analysed to nominal 5000.
            document.NetValue = 100;
            document.NominalAnalysisItems[0].NominalSpecification = NominalSpecificationFactory.Factory.CreateNew("5000", " ", " ");
            document.NominalAnalysisItems[0].Amount = 100;
            return document;
        }

        /// <summary>A new sales order for the first customer; after each save the screen starts the next one.</summary>
        static void NewOrder(Screen s)
        {
            // Each new order takes the reference of the first customer, which is queried again on
            // every call.
            Func<SOPOrder> next = () => new SOPOrder { CustomerReference = new Customers().First.Reference };
            s.Bind(next());
            // This works like EntryScreen's Save, so EndSave also sees the new order in slot 0
            // rather than the one just saved.
            s.Save = () => { ((SOPOrder)s.Amendable.BoundObjects[0]).Update(); s.Amendable.BoundObjects[0] = next(); };
        }
    }
}
