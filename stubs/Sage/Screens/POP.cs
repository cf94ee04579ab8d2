// Stand-in for the accounting host's API (Sage.Accounting.POP, Sage.Accounting.POP.Views): what
// the purchase order screens list and save, read from the purchase orders and goods received of the
// stand-in's company data. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.Accounting.POP
{
    /// <summary>A received or returned line as the amend GRN grid lists it.</summary>
    public class POPAmendReceiptReturnItem
    {
        public POPAmendReceiptReturnItem(string grnNo, DateTime date) { GRNDocumentNo = grnNo; DocumentDate = date; }
        public string GRNDocumentNo { get; private set; }
        public DateTime DocumentDate { get; private set; }
    }

    /// <summary>The goods received entry: saving it records the receipt under the next GRN number.</summary>
    public class POPReceiptReturnAdjustment : PersistentObject
    {
        public string AdjustmentGRNNo { get; private set; }
    }

    /// <summary>One order line as invoiced or credited.</summary>
    public class POPInvoiceCreditLine
    {
        public POPOrderReturnLine POPOrderReturnLine { get; private set; }
        public string POPInvoiceCreditNo { get; private set; }
        public DateTime InvoiceCreditDate { get; private set; }
    }
}

namespace Sage.Accounting.POP.Views
{
    public class POPReceiptReturnView
    {
        public string DocumentNo { get; private set; }
    }

    public class POPOrderItemView
    {
        public POPOrderItemView(POPOrderReturn order) { DocumentNo = order.DocumentNo; DocumentDate = order.DocumentDate; }
        public string DocumentNo { get; private set; }
        public DateTime DocumentDate { get; private set; }
    }

    public class POPArchivedOrderItemView : POPOrderItemView
    {
        public POPArchivedOrderItemView(POPOrderReturn order) : base(order) { }
    }
}
