// Stand-in for the accounting host's API (Sage.Accounting.SalesLedger): customers and their posted
// entries, kept in the stand-in's company data, and the transaction enquiry over them. Not the
// host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.TradeLedger;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.SalesLedger.Customer> Customers { get; set; } = new List<Sage.Accounting.SalesLedger.Customer>();
        public List<Sage.Accounting.SalesLedger.PostedSalesAccountEntry> PostedSalesEntries { get; set; } = new List<Sage.Accounting.SalesLedger.PostedSalesAccountEntry>();
    }
}

namespace Sage.Accounting.SalesLedger
{
    /// <summary>A customer record; an empty one (no Reference) stands for "no customer".</summary>
    public class Customer : Sage.ObjectStore.PersistentObject
    {
        [XmlAttribute] public string Reference { get; set; }
        [XmlAttribute] public string Name { get; set; }

        [XmlIgnore] public string SourceReference { get { return Reference; } }
        [XmlIgnore] public string CustomerAccountNumber { get { return Reference; } }

        /// <summary>The active company's customer with that reference, or an empty one.</summary>
        internal static Customer Find(string reference)
        {
            return CompanyStore.Data.Customers.FirstOrDefault(c => c.Reference == reference) ?? new Customer();
        }
    }

    public class Customers : Sage.ObjectStore.PersistentObjectCollection<Customer>
    {
        protected override IEnumerable<Customer> Source { get { return CompanyStore.Data.Customers; } }
    }

    /// <summary>A posted customer entry (EntryType as for suppliers: 4 invoice, 5 credit note, 6 payment), optionally for a project.</summary>
    public class PostedSalesAccountEntry
    {
        public long URN { get; set; }
        public string CustomerReference { get; set; }
        public long EntryType { get; set; }
        public string InstrumentNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public string ProjectCode { get; set; }
    }

    /// <summary>The customer transaction enquiry: one customer and the rows of its posted entries.</summary>
    public class TransactionEnquiryCoordinator
    {
        public TransactionEnquiryCoordinator(Customer customer) { Customer = customer; }

        public Customer Customer { get; private set; }

        public List<Views.TransactionEnquiryView> Entries
        {
            get { return CompanyStore.Data.PostedSalesEntries.Where(e => e.CustomerReference == Customer.Reference).Select(e => new Views.TransactionEnquiryView(e)).ToList(); }
        }
    }
}

namespace Sage.Accounting.SalesLedger.Views
{
    public class TransactionEnquiryView
    {
        private readonly PostedSalesAccountEntry entry;
        internal TransactionEnquiryView(PostedSalesAccountEntry entry) { this.entry = entry; }

        public long URN { get { return entry.URN; } }
        public string InstrumentNo { get { return entry.InstrumentNo; } }
        public DateTime InstrumentDate { get { return entry.InstrumentDate; } }
        public string EntryTypeString { get { return EntryTypes.Text(entry.EntryType); } }
    }
}

namespace Sage.Accounting.TradeLedger
{
    /// <summary>The type of a trading entry; the numbers are the EntryType of posted entries.</summary>
    public enum TradingAccountEntryTypeEnum
    {
        TradingAccountEntryTypeInvoice = 4,
        TradingAccountEntryTypeCreditNote = 5,
        TradingAccountEntryTypePayment = 6
    }

    internal static class EntryTypes
    {
        /// <summary>The text an enquiry shows for an entry type.</summary>
        internal static string Text(long entryType)
        {
            switch ((TradingAccountEntryTypeEnum)entryType)
            {
                case TradingAccountEntryTypeEnum.TradingAccountEntryTypeInvoice: return "Invoice";
                case TradingAccountEntryTypeEnum.TradingAccountEntryTypeCreditNote: return "Credit Note";
                case TradingAccountEntryTypeEnum.TradingAccountEntryTypePayment: return "Payment";
                default: return "Other";
            }
        }
    }
}
