// Stand-in for the accounting host's API (Sage.Accounting.POP and PurchaseLedger): matching a
// supplier's invoice or credit note to its order lines, and the pending batch entry it posts.
// Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.TradeLedger;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.Accounting.POP
{
    public enum POPLineTypeEnum { EnumLineTypeStandard, EnumLineTypeCharge }

    /// <summary>Goods received against the item's order line that an invoice can take.</summary>
    public class POPMatchInvCredGRNLine
    {
        internal POPMatchInvCredGRNLine(POPReceiptReturnLine grn, decimal open)
        {
            POPReceiptReturnLineID = grn.ID; GRNNo = grn.GRNNo; ReceiptReturnQuantity = open;
        }
        public long POPReceiptReturnLineID { get; private set; }
        public string GRNNo { get; private set; }
        /// <summary>What is received and not yet invoiced.</summary>
        public decimal ReceiptReturnQuantity { get; private set; }
        public bool IsSelected { get; set; }
        public decimal LineUnitQuantity { get; set; }
    }

    /// <summary>An order line the supplier's invoice (or credit note) can take.</summary>
    public class POPInvCredItem
    {
        internal POPInvCredItem(POPOrderReturnLine line, decimal open, List<POPMatchInvCredGRNLine> grnLines)
        {
            POPOrderReturnLine = line; OpenQuantity = open; GRNLines = grnLines;
            LineNominalSpecification = line.NominalSpecification;
        }
        internal decimal OpenQuantity { get; private set; }

        public POPOrderReturnLine POPOrderReturnLine { get; private set; }
        public long POPOrderReturnLineDbKey { get { return POPOrderReturnLine.LineID; } }
        public string DocumentNo { get { return POPOrderReturnLine.POPOrderReturn.DocumentNo; } }
        public POPLineTypeEnum LineType { get { return POPLineTypeEnum.EnumLineTypeStandard; } }
        /// <summary>The stand-in has no landed costs.</summary>
        public int LandedCostsType { get { return 0; } }
        public NominalSpecification LineNominalSpecification { get; private set; }
        public List<POPMatchInvCredGRNLine> GRNLines { get; private set; }
        public bool IsSelected { get; set; }
        public decimal LineUnitQuantity { get; set; }
        public decimal NewDiscountedUnitPrice { get; set; }
    }

    public class POPInvCredItems : PersistentObjectCollection<POPInvCredItem>
    {
        internal List<POPInvCredItem> All = new List<POPInvCredItem>();
        protected override IEnumerable<POPInvCredItem> Source { get { return All; } }
    }

    /// <summary>
    /// Matches an invoice (MatchInvoices) or credit note to the supplier's order lines. An invoice
    /// takes what is not yet invoiced: of the goods received when the ledger matches through GRNs,
    /// of the ordered quantity when MatchInvCredToOrdRetOnly is on. A credit note gives back what
    /// was invoiced. Post makes the instrument; its Update posts it and counts the lines invoiced.
    /// </summary>
    public class POPMatchInvCredCoordinator
    {
        public bool MatchInvoices { get; set; }
        public DateTime InvoiceCreditDate { get; set; }
        public string InvoiceCreditNo { get; set; }
        public decimal ExchangeRate { get; set; }
        public Supplier Supplier { get; set; }
        public decimal InvCredGoodsValue { get; set; }
        public decimal InvCredTaxValue { get; set; }
        public POPLedger POPLedger { get { return new POPLedger(); } }
        public POPInvCredItems InvCredItems { get; private set; } = new POPInvCredItems();

        public void PopulateInvCredItems()
        {
            var data = CompanyStore.Data;
            bool toOrderLines = data.POPSettings.MatchInvCredToOrdRetOnly;
            var items = new List<POPInvCredItem>();
            foreach (var order in data.POPOrders.Where(o => o.SupplierReference == Supplier.Reference && o.Status == POPOrderStatus.Live))
                foreach (var line in order.Lines.Where(l => !(l is POPCommentLine)))
                {
                    var grns = data.GoodsReceived.Where(g => g.OrderLineID == line.LineID).ToList();
                    decimal open = !MatchInvoices ? line.InvoicedQuantity
                        : toOrderLines ? line.LineQuantity - line.InvoicedQuantity
                        : Math.Min(grns.Sum(g => g.ReceiptReturnQuantity), line.LineQuantity) - line.InvoicedQuantity;
                    if (open <= 0) continue;
                    var grnLines = MatchInvoices && !toOrderLines
                        ? grns.Where(g => g.ReceiptReturnQuantity > g.InvoicedQuantity).Select(g => new POPMatchInvCredGRNLine(g, g.ReceiptReturnQuantity - g.InvoicedQuantity)).ToList()
                        : new List<POPMatchInvCredGRNLine>();
                    items.Add(new POPInvCredItem(line, open, grnLines));
                }
            InvCredItems = new POPInvCredItems { All = items };
        }

        private IEnumerable<POPInvCredItem> Selected { get { return InvCredItems.All.Where(i => i.IsSelected); } }

        /// <summary>Refuses a match with no line selected, or a quantity the line does not have open.</summary>
        public void Validate()
        {
            if (Supplier == null || Supplier.PLSupplierAccount.IsNull) throw new InvalidOperationException("No supplier to match");
            if (!Selected.Any()) throw new InvalidOperationException("No order lines are selected");
            foreach (var item in Selected)
                if (item.LineUnitQuantity <= 0 || item.LineUnitQuantity > item.OpenQuantity)
                    throw new InvalidOperationException("Order " + item.DocumentNo + " line " + item.POPOrderReturnLine.PrintSequenceNumber
                        + ": quantity " + item.LineUnitQuantity + " but " + item.OpenQuantity + " can be matched");
        }

        public PendingPurchaseBatchEntry Post()
        {
            Validate();
            TradingNotificationInstrument instrument = MatchInvoices
                ? (TradingNotificationInstrument)new PurchaseInvoiceInstrument() : new PurchaseCreditNoteInstrument();
            instrument.NominalAnalysisItems.Clear();
            instrument.TaxAnalysisItems.Clear();
            instrument.Supplier = Supplier;
            instrument.InstrumentNo = InvoiceCreditNo;
            instrument.InstrumentDate = InvoiceCreditDate;
            instrument.DocumentToBaseCurrencyRate.ExchangeRate = ExchangeRate;
            instrument.NetValue = InvCredGoodsValue;
            instrument.TaxValue = InvCredTaxValue;
            var selected = Selected.ToList();
            foreach (var item in selected)
                instrument.NominalAnalysisItems.Add(item.LineNominalSpecification, Math.Round(item.LineUnitQuantity * item.NewDiscountedUnitPrice, 2));
            int sign = MatchInvoices ? 1 : -1;
            instrument.AfterPosting = entry =>
            {
                foreach (var item in selected)
                {
                    item.POPOrderReturnLine.Stored.InvoicedQuantity += sign * item.LineUnitQuantity;
                    foreach (var g in item.GRNLines.Where(g => g.IsSelected))
                        CompanyStore.Data.GoodsReceived.First(r => r.ID == g.POPReceiptReturnLineID).InvoicedQuantity += g.LineUnitQuantity;
                }
            };
            var pending = new PendingPurchaseBatchEntry();
            pending.BatchItems.Add(MatchInvoices ? (PendingPurchaseBatchItem)new PendingPurchaseInvoiceBatchItem(instrument) : new PendingPurchaseCreditNoteBatchItem(instrument));
            return pending;
        }
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    public class PendingPurchaseBatchEntry
    {
        public PendingPurchaseBatchItems BatchItems { get; } = new PendingPurchaseBatchItems();
    }

    public class PendingPurchaseBatchItems : List<PendingPurchaseBatchItem>
    {
        public PendingPurchaseBatchItem First { get { return Count == 0 ? null : this[0]; } }
    }

    public abstract class PendingPurchaseBatchItem
    {
        protected PendingPurchaseBatchItem(TradingNotificationInstrument instrument) { TradeInstrument = instrument; }
        /// <summary>The instrument to finish; its Update posts it.</summary>
        public TradingNotificationInstrument TradeInstrument { get; private set; }
    }

    public class PendingPurchaseInvoiceBatchItem : PendingPurchaseBatchItem
    {
        internal PendingPurchaseInvoiceBatchItem(TradingNotificationInstrument instrument) : base(instrument) { }
    }

    public class PendingPurchaseCreditNoteBatchItem : PendingPurchaseBatchItem
    {
        internal PendingPurchaseCreditNoteBatchItem(TradingNotificationInstrument instrument) : base(instrument) { }
    }
}
