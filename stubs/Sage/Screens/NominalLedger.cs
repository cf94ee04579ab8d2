// Stand-in for the accounting host's API (Sage.Accounting.NominalLedger.Views): the nominal
// transaction enquiry's rows, drawn from the purchase and sales ledger entries of the stand-in's
// company data (current) and the archived purchase entries (historical). Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.Accounting.NominalLedger.Views
{
    /// <summary>The ledger a nominal transaction came from.</summary>
    public enum TransactionSource { LedgerNominal, LedgerPurchase, LedgerPOP, LedgerSales, LedgerSOP }

    public class NominalAccountPostedView
    {
        internal NominalAccountPostedView(long urn, DateTime date, string reference, TransactionSource source)
        {
            URN = urn; InstrumentDate = date; Reference = reference; Source = source;
        }

        public long URN { get; private set; }
        public DateTime InstrumentDate { get; private set; }
        public string Reference { get; private set; }
        public TransactionSource Source { get; private set; }
    }

    public class NominalAccountDeletedView : NominalAccountPostedView
    {
        internal NominalAccountDeletedView(long urn, DateTime date, string reference, TransactionSource source) : base(urn, date, reference, source) { }
    }

    public class NominalAccountPostedViews : PersistentObjectCollection<NominalAccountPostedView>
    {
        protected override IEnumerable<NominalAccountPostedView> Source
        {
            get
            {
                var data = CompanyStore.Data;
                return data.PostedPurchaseEntries.Select(e => new NominalAccountPostedView(e.URN, e.InstrumentDate, e.InstrumentNo, TransactionSource.LedgerPurchase))
                    .Concat(data.PostedSalesEntries.Select(e => new NominalAccountPostedView(e.URN, e.InstrumentDate, e.InstrumentNo, TransactionSource.LedgerSales)));
            }
        }
    }

    public class NominalAccountDeletedViews : PersistentObjectCollection<NominalAccountDeletedView>
    {
        protected override IEnumerable<NominalAccountDeletedView> Source
        {
            get { return CompanyStore.Data.ArchivedPurchaseEntries.Select(e => new NominalAccountDeletedView(e.URN, e.InstrumentDate, e.InstrumentNo, TransactionSource.LedgerPurchase)); }
        }
    }
}
