// Stand-in for the accounting host's API (Sage.Accounting.PurchaseLedger): what the purchase
// ledger screens read: the supplier transaction enquiry over the posted and archived entries, the
// entries fetched by URN and date, and batch items committed through the purchase ledger's message
// source. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.TradeLedger;
using Sage.Common.Messaging;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        /// <summary>Entries moved out of the current ledger: the enquiries' historic rows.</summary>
        public List<Sage.Accounting.PurchaseLedger.ArchivedPurchaseAccountEntry> ArchivedPurchaseEntries { get; set; } = new List<Sage.Accounting.PurchaseLedger.ArchivedPurchaseAccountEntry>();
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    public partial class Supplier
    {
        [XmlIgnore] public string SourceReference { get { return Reference; } }
    }

    public partial class PostedPurchaseAccountEntry : TradingAccountEntry { }

    public class Suppliers : PersistentObjectCollection<Supplier>
    {
        protected override IEnumerable<Supplier> Source { get { return CompanyStore.Data.Suppliers; } }
    }

    public class ArchivedPurchaseAccountEntry
    {
        public long URN { get; set; }
        public string SupplierReference { get; set; }
        public long EntryType { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public string EntryTypeString { get { return EntryTypes.Text(EntryType); } }
    }

    public class PostedPurchaseAccountEntriesFactory
    {
        public static PostedPurchaseAccountEntriesFactory Factory { get; } = new PostedPurchaseAccountEntriesFactory();

        /// <summary>The posted entries with that URN and instrument date.</summary>
        public PostedPurchaseAccountEntries FetchEntriesWithURNAndDate(long urn, DateTime date)
        {
            var entries = new PostedPurchaseAccountEntries();
            entries.Query.Filters.Add(new Filter("URN", urn));
            entries.Query.Filters.Add(new Filter("InstrumentDate", date));
            entries.Find();
            return entries;
        }
    }

    /// <summary>The supplier transaction enquiry: one supplier and the rows of its current and archived entries.</summary>
    public class TransactionEnquiryCoordinator
    {
        public TransactionEnquiryCoordinator(Supplier supplier) { Supplier = supplier; }

        public Supplier Supplier { get; private set; }

        public List<Views.TransactionEnquiryView> Entries
        {
            get { return Supplier.SupplierAccount.PostedEntries.Select(e => new Views.TransactionEnquiryView(e)).ToList(); }
        }

        public List<ArchivedPurchaseAccountEntry> ArchivedEntries
        {
            get { return CompanyStore.Data.ArchivedPurchaseEntries.Where(e => e.SupplierReference == Supplier.Reference).ToList(); }
        }
    }

    public static class PurchaseLedgerMessageSource
    {
        /// <summary>Sent with the batch item as sender when a batch item has been posted.</summary>
        public static readonly MessageSource BatchItemCommittedSource = new MessageSource("PurchaseBatchItemCommitted");
    }

    /// <summary>The purchase batch entry: Commit posts each item of the batch and announces it.</summary>
    public class PurchaseBatchCoordinator
    {
        public PendingPurchaseBatchEntry Batch { get; } = new PendingPurchaseBatchEntry();

        public void Add(TradingNotificationInstrument instrument)
        {
            Batch.BatchItems.Add(instrument is PurchaseInvoiceInstrument ? (PendingPurchaseBatchItem)new PendingPurchaseInvoiceBatchItem(instrument) : new PendingPurchaseCreditNoteBatchItem(instrument));
        }

        /// <summary>Posts the items in turn; the purchase ledger sends each, once posted, to the batch commit subscribers.</summary>
        public void Commit()
        {
            foreach (PendingPurchaseBatchItem item in Batch.BatchItems)
            {
                item.TradeInstrument.Update();
                MessageService.GetInstance().Publish(PurchaseLedgerMessageSource.BatchItemCommittedSource, item);
            }
            Batch.BatchItems.Clear();
        }
    }
}

namespace Sage.Accounting.PurchaseLedger.Views
{
    public class TransactionEnquiryView
    {
        private readonly PostedPurchaseAccountEntry entry;
        internal TransactionEnquiryView(PostedPurchaseAccountEntry entry) { this.entry = entry; }

        public long URN { get { return entry.URN; } }
        public string InstrumentNo { get { return entry.InstrumentNo; } }
        public string SecondReferenceNo { get { return entry.SecondReferenceNo; } }
        public DateTime InstrumentDate { get { return entry.InstrumentDate; } }
        public string EntryTypeString { get { return EntryTypes.Text(entry.EntryType); } }
    }
}

namespace Sage.Accounting.TradeLedger
{
    public abstract partial class TradingInstrument
    {
        /// <summary>Invoice or credit note, for an instrument that is one; screens compare its name.</summary>
        public TradingAccountEntryTypeEnum EntryType { get { return (TradingAccountEntryTypeEnum)((TradingNotificationInstrument)this).PostedEntryType; } }
    }

    /// <summary>What posted supplier and customer entries share, as the enquiries read it.</summary>
    public interface TradingAccountEntry
    {
        string SecondReferenceNo { get; }
    }
}
