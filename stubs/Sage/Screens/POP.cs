// Stand-in for the accounting host's API (Sage.Accounting.POP, Sage.Accounting.POP.Views): what
// the purchase order screens show and save, over the purchase orders and goods received of the
// stand-in's company data: goods received notes (their dates), receiving an order, archived orders
// and the order lines that invoices and credit notes took. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.PurchaseLedger;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.POP.POPGoodsReceivedNote> GoodsReceivedNotes { get; set; } = new List<Sage.Accounting.POP.POPGoodsReceivedNote>();
        public long LastGRNNo { get; set; }
        public List<Sage.Accounting.POP.POPOrder> ArchivedPOPOrders { get; set; } = new List<Sage.Accounting.POP.POPOrder>();
        public List<Sage.Accounting.POP.POPInvoiceCreditLine> POPInvoiceCreditLines { get; set; } = new List<Sage.Accounting.POP.POPInvoiceCreditLine>();
    }
}

namespace Sage.Accounting.POP
{
    /// <summary>An order (or return) as the order screens show it.</summary>
    public class POPOrderReturn
    {
        private readonly POPOrder order;
        public POPOrderReturn(POPOrder order) { this.order = order; }
        public string DocumentNo { get { return order.DocumentNo; } }
        public DateTime DocumentDate { get { return order.DocumentDate; } }
    }

    /// <summary>The heading of a goods received note: its number and date.</summary>
    public class POPGoodsReceivedNote
    {
        [XmlAttribute] public string GRNNo { get; set; }
        [XmlAttribute] public DateTime DocumentDate { get; set; }

        internal static POPGoodsReceivedNote Find(string grnNo)
        {
            return CompanyStore.Data.GoodsReceivedNotes.FirstOrDefault(g => g.GRNNo == grnNo) ?? new POPGoodsReceivedNote();
        }
    }

    /// <summary>A received or returned line as the amend GRN grid lists it.</summary>
    public class POPAmendReceiptReturnItem
    {
        public POPAmendReceiptReturnItem(POPReceiptReturnLine line) { GRNDocumentNo = line.GRNNo; DocumentDate = POPGoodsReceivedNote.Find(line.GRNNo).DocumentDate; }
        public string GRNDocumentNo { get; private set; }
        public DateTime DocumentDate { get; private set; }
    }

    /// <summary>Goods received against an order: saving it receives what is still to come under the next GRN number.</summary>
    public class POPReceiptReturnAdjustment : PersistentObject
    {
        public POPReceiptReturnAdjustment(POPOrder order) { Order = order; }
        public POPOrder Order { get; private set; }
        public string AdjustmentGRNNo { get; private set; }

        public override void Update()
        {
            var data = CompanyStore.Data;
            AdjustmentGRNNo = (++data.LastGRNNo).ToString("D10");
            data.GoodsReceivedNotes.Add(new POPGoodsReceivedNote { GRNNo = AdjustmentGRNNo, DocumentDate = DateTime.Today });
            foreach (var line in Order.Lines.OfType<POPStandardItemLine>())
            {
                decimal due = line.LineQuantity - data.GoodsReceived.Where(g => g.OrderLineID == line.LineID).Sum(g => g.ReceiptReturnQuantity);
                if (due > 0)
                    data.GoodsReceived.Add(new POPReceiptReturnLine { ID = data.GoodsReceived.Select(g => g.ID).DefaultIfEmpty().Max() + 1, GRNNo = AdjustmentGRNNo, OrderLineID = line.LineID, ReceiptReturnQuantity = due });
            }
            CompanyStore.Save();
        }
    }

    /// <summary>An order line as an invoice or credit note took it.</summary>
    public class POPInvoiceCreditLine
    {
        [XmlAttribute] public string POPInvoiceCreditNo { get; set; }
        [XmlAttribute] public DateTime InvoiceCreditDate { get; set; }
        [XmlAttribute] public long OrderLineID { get; set; }

        /// <summary>The line of a current or archived order.</summary>
        [XmlIgnore]
        public POPOrderReturnLine POPOrderReturnLine
        {
            get
            {
                var data = CompanyStore.Data;
                POPOrder order = data.POPOrders.Concat(data.ArchivedPOPOrders).First(o => o.Lines.Any(l => l.LineID == OrderLineID));
                POPOrderReturnLine line = order.Lines.First(l => l.LineID == OrderLineID);
                line.POPOrderReturn = order;
                return line;
            }
        }
    }

    public class POPInvoiceCreditLines : PersistentObjectCollection<POPInvoiceCreditLine>
    {
        protected override IEnumerable<POPInvoiceCreditLine> Source { get { return CompanyStore.Data.POPInvoiceCreditLines; } }
    }

    public class ArchivedPOPOrders : PersistentObjectCollection<POPOrder>
    {
        protected override IEnumerable<POPOrder> Source { get { return CompanyStore.Data.ArchivedPOPOrders; } }
    }

    public class POPReceiptReturns : PersistentObjectCollection<POPReceiptReturnLine>
    {
        protected override IEnumerable<POPReceiptReturnLine> Source { get { return CompanyStore.Data.GoodsReceived; } }
    }
}

namespace Sage.Accounting.POP.Views
{
    /// <summary>A goods received note as the delivery history lists it.</summary>
    public class POPReceiptReturnView
    {
        public POPReceiptReturnView(POPGoodsReceivedNote note) { DocumentNo = note.GRNNo; DocumentDate = note.DocumentDate; }
        public string DocumentNo { get; private set; }
        public DateTime DocumentDate { get; private set; }
    }

    public class POPReceiptReturnViews : PersistentObjectCollection<POPReceiptReturnView>
    {
        protected override IEnumerable<POPReceiptReturnView> Source { get { return CompanyStore.Data.GoodsReceivedNotes.Select(n => new POPReceiptReturnView(n)); } }
    }

    public class POPOrderItemView
    {
        public POPOrderItemView(POPOrder order) { DocumentNo = order.DocumentNo; DocumentDate = order.DocumentDate; }
        public string DocumentNo { get; private set; }
        public DateTime DocumentDate { get; private set; }
    }

    public class POPArchivedOrderItemView : POPOrderItemView
    {
        public POPArchivedOrderItemView(POPOrder order) : base(order) { }
    }
}
