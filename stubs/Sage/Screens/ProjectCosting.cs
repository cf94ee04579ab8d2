// Stand-in for the accounting host's API (Sage.Accounting.ProjectCosting): the project cost and
// revenue enquiries' rows. Purchase entries posted with project analysis and sales entries posted to
// a project give invoice rows; other project transactions (timesheets, stock issues...) are kept in
// the stand-in's company data. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.ProjectCosting.PCTransaction> ProjectTransactions { get; set; } = new List<Sage.Accounting.ProjectCosting.PCTransaction>();
    }
}

namespace Sage.Accounting.ProjectCosting
{
    /// <summary>A project transaction; Revenue false is a cost.</summary>
    public class PCTransaction
    {
        [XmlAttribute] public string ProjectCode { get; set; }
        [XmlAttribute] public bool Revenue { get; set; }
        [XmlAttribute] public string TransactionType { get; set; }
        [XmlAttribute] public long URN { get; set; }
        [XmlAttribute] public DateTime TransactionDate { get; set; }
    }

    public class PCCostTransactionView
    {
        internal PCCostTransactionView(PCTransaction t) { Transaction = t; }
        internal PCTransaction Transaction { get; private set; }
        public string TransactionType { get { return Transaction.TransactionType; } }
        public long URN { get { return Transaction.URN; } }
        public DateTime TransactionDate { get { return Transaction.TransactionDate; } }
    }

    public class PCRevenueTransactionView : PCCostTransactionView
    {
        internal PCRevenueTransactionView(PCTransaction t) : base(t) { }
    }

    public class PCCostTransactionViews : PersistentObjectCollection<PCCostTransactionView>
    {
        protected override IEnumerable<PCCostTransactionView> Source
        {
            get
            {
                var data = CompanyStore.Data;
                return data.PostedPurchaseEntries.Where(e => e.ProjectAnalysis.Count > 0)
                    .Select(e => new PCTransaction { ProjectCode = e.ProjectAnalysis[0].Code.Split('/')[0], TransactionType = e.EntryType == Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntry.InvoiceType ? "Purchase Invoice" : "Purchase Credit Note", URN = e.URN, TransactionDate = e.InstrumentDate })
                    .Concat(data.ProjectTransactions.Where(t => !t.Revenue)).Select(t => new PCCostTransactionView(t));
            }
        }
    }

    public class PCRevenueTransactionViews : PersistentObjectCollection<PCRevenueTransactionView>
    {
        protected override IEnumerable<PCRevenueTransactionView> Source
        {
            get
            {
                var data = CompanyStore.Data;
                return data.PostedSalesEntries.Where(e => !string.IsNullOrEmpty(e.ProjectCode))
                    .Select(e => new PCTransaction { ProjectCode = e.ProjectCode, Revenue = true, TransactionType = e.EntryType == Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntry.InvoiceType ? "Sales Invoice" : "Sales Credit Note", URN = e.URN, TransactionDate = e.InstrumentDate })
                    .Concat(data.ProjectTransactions.Where(t => t.Revenue)).Select(t => new PCRevenueTransactionView(t));
            }
        }
    }
}
