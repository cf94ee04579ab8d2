// Stand-in for the accounting host's API (Sage.Accounting.SOP): sales orders and returns, despatch
// notes (despatch receipts) and the views the despatch screens list, kept in the stand-in's company
// data. A new order gets the next number on save and the SOP ledger's message source tells the
// subscribers. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.SalesLedger;
using Sage.Common.Messaging;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.SOP.SOPOrder> SOPOrders { get; set; } = new List<Sage.Accounting.SOP.SOPOrder>();
        public List<Sage.Accounting.SOP.SOPReturn> SOPReturns { get; set; } = new List<Sage.Accounting.SOP.SOPReturn>();
        public List<Sage.Accounting.SOP.SOPDespatchReceipt> SOPDespatchReceipts { get; set; } = new List<Sage.Accounting.SOP.SOPDespatchReceipt>();
        public int LastSOPOrderNo { get; set; }
        public int LastDespatchNo { get; set; }
    }
}

namespace Sage.Accounting.SOP
{
    public static class SOPLedgerMessageSource
    {
        /// <summary>Sent with the order as sender when a new order is given its number.</summary>
        public static readonly MessageSource DocumentNumberAssignedSource = new MessageSource("SOPDocumentNumberAssigned");
    }

    /// <summary>What sales orders and returns share.</summary>
    public class SOPOrderReturn : PersistentObject
    {
        [XmlAttribute] public string DocumentNo { get; set; }
        [XmlAttribute] public DateTime DocumentDate { get; set; }
        [XmlAttribute] public string CustomerReference { get; set; }

        [XmlIgnore] public Customer Customer { get { return Customer.Find(CustomerReference); } }
    }

    public class SOPOrder : SOPOrderReturn
    {
        public SOPOrder() { DocumentDate = DateTime.Today; }

        /// <summary>Saves the order; a new one first gets the next order number, which the SOP ledger announces.</summary>
        public override void Update()
        {
            var data = CompanyStore.Data;
            if (string.IsNullOrEmpty(DocumentNo))
            {
                DocumentNo = (++data.LastSOPOrderNo).ToString("D10");
                MessageService.GetInstance().Publish(SOPLedgerMessageSource.DocumentNumberAssignedSource, this);
            }
            if (!data.SOPOrders.Any(o => o.DocumentNo == DocumentNo)) data.SOPOrders.Add(this);
            CompanyStore.Save();
        }
    }

    public class SOPReturn : SOPOrderReturn { }

    public class SOPOrders : PersistentObjectCollection<SOPOrder>
    {
        protected override IEnumerable<SOPOrder> Source { get { return CompanyStore.Data.SOPOrders; } }
    }

    public class SOPReturns : PersistentObjectCollection<SOPReturn>
    {
        protected override IEnumerable<SOPReturn> Source { get { return CompanyStore.Data.SOPReturns; } }
    }

    /// <summary>A despatch note: the goods of one order sent on one day.</summary>
    public class SOPDespatchReceipt : PersistentObject
    {
        [XmlAttribute] public string DocumentNo { get; set; }
        [XmlAttribute] public DateTime DateTimeCreated { get; set; }
        [XmlAttribute] public string OrderNo { get; set; }

        /// <summary>The order despatched, or an empty one.</summary>
        [XmlIgnore] public SOPOrder SOPOrder { get { return CompanyStore.Data.SOPOrders.FirstOrDefault(o => o.DocumentNo == OrderNo) ?? new SOPOrder(); } }

        /// <summary>Saves the despatch; a new one first gets the next despatch note number.</summary>
        public override void Update()
        {
            var data = CompanyStore.Data;
            if (string.IsNullOrEmpty(DocumentNo))
            {
                DocumentNo = (++data.LastDespatchNo).ToString("D10");
                DateTimeCreated = DateTime.Now;
                data.SOPDespatchReceipts.Add(this);
            }
            CompanyStore.Save();
        }
    }

    public class SOPDespatchReceipts : PersistentObjectCollection<SOPDespatchReceipt>
    {
        protected override IEnumerable<SOPDespatchReceipt> Source { get { return CompanyStore.Data.SOPDespatchReceipts; } }
    }

    /// <summary>A despatch as the amend despatch history grid lists it.</summary>
    public class SOPAmendDespatchItem
    {
        public SOPAmendDespatchItem(SOPDespatchReceipt receipt) { DespatchNoteNo = receipt.DocumentNo; }
        public string DespatchNoteNo { get; private set; }
    }
}

namespace Sage.Accounting.SOP.Views
{
    /// <summary>A despatched line as the amend despatch screen lists it.</summary>
    public class SOPDespatchReceiptItemView
    {
        public SOPDespatchReceiptItemView(SOPDespatchReceipt receipt) { DespatchReceiptNo = receipt.DocumentNo; }
        public string DespatchReceiptNo { get; private set; }
    }

    /// <summary>A despatch of an order as the despatch history lists it.</summary>
    public class SOPOrderDespatchReceiptItemView
    {
        public SOPOrderDespatchReceiptItemView(SOPDespatchReceipt receipt) { DespatchReceiptNo = receipt.DocumentNo; }
        public string DespatchReceiptNo { get; private set; }
    }
}
