// Stand-in for the accounting host's API (Sage.Accounting.PurchaseLedger): suppliers and their
// posted entries, kept in the stand-in's company data. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.Common;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.PurchaseLedger.Supplier> Suppliers { get; set; } = new List<Sage.Accounting.PurchaseLedger.Supplier>();
        public List<Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntry> PostedPurchaseEntries { get; set; } = new List<Sage.Accounting.PurchaseLedger.PostedPurchaseAccountEntry>();
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    /// <summary>A supplier record; an empty one (no Reference) stands for "no supplier".</summary>
    public partial class Supplier : PersistentObject
    {
        [XmlAttribute] public string Reference { get; set; }
        [XmlAttribute] public string Name { get; set; }
        public int EarlySettlementDiscountDays { get; set; }
        public decimal EarlySettlementDiscountPercent { get; set; }
        public string DefaultNominalAccount { get; set; }

        [XmlIgnore] public PLSupplierAccount PLSupplierAccount { get { return new PLSupplierAccount(string.IsNullOrEmpty(Reference)); } }
        [XmlIgnore] public SupplierAccount SupplierAccount { get { return new SupplierAccount(this); } }
        [XmlIgnore] public NominalSpecification DefaultNominalCode { get { return NominalSpecificationFactory.Factory.CreateNew(DefaultNominalAccount, " ", " "); } }
    }

    public partial class PLSupplierAccount
    {
        internal PLSupplierAccount(bool isNull) { IsNull = isNull; }
        public bool IsNull { get; private set; }
    }

    public partial class SupplierAccount
    {
        private readonly Supplier supplier;
        internal SupplierAccount(Supplier supplier) { this.supplier = supplier; }
        public PostedPurchaseAccountEntries PostedEntries { get { return new PostedPurchaseAccountEntries(supplier.Reference); } }
    }

    public partial class SupplierFactory
    {
        public static SupplierFactory Factory { get; } = new SupplierFactory();

        /// <summary>Throws ObjectNotFoundException when the company has no supplier with that reference.</summary>
        public Supplier Fetch(string reference)
        {
            var s = CompanyStore.Data.Suppliers.FirstOrDefault(x => x.Reference == reference);
            if (s == null) throw new ObjectNotFoundException("Supplier " + reference + " not found");
            return s;
        }
    }

    /// <summary>
    /// A posted supplier entry. EntryType 4 is an invoice and 5 a credit note. An invoice posted
    /// while the company requires authorisation waits for it (AwaitingAuthorisation).
    /// </summary>
    public partial class PostedPurchaseAccountEntry
    {
        public const long InvoiceType = (long)Sage.Accounting.TradeLedger.TradingAccountEntryTypeEnum.TradingAccountEntryTypeInvoice;
        public const long CreditNoteType = (long)Sage.Accounting.TradeLedger.TradingAccountEntryTypeEnum.TradingAccountEntryTypeCreditNote;
        private string queried = "";

        public long URN { get; set; }
        public string SupplierReference { get; set; }
        public long EntryType { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public decimal DocumentNetValue { get; set; }
        public decimal DocumentTaxValue { get; set; }
        public decimal DocumentGrossValue { get; set; }
        public string Queried { get { return queried; } set { queried = value ?? ""; } }
        public bool AwaitingAuthorisation { get; set; }
        public List<PostedAnalysis> NominalAnalysis { get; set; } = new List<PostedAnalysis>();
        public List<PostedAnalysis> TaxAnalysis { get; set; } = new List<PostedAnalysis>();
        public List<PostedAnalysis> ProjectAnalysis { get; set; } = new List<PostedAnalysis>();

        [XmlIgnore] public PostingReference PostingReference { get { return new PostingReference(URN); } }
    }

    /// <summary>One analysis line of a posted entry: nominal (Code = account-cc-dept), tax (Code = tax code) or project (Code = project/cost item).</summary>
    public class PostedAnalysis
    {
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public decimal Amount { get; set; }
        [XmlAttribute] public decimal Goods { get; set; }
        [XmlAttribute] public decimal Quantity { get; set; }
        [XmlAttribute] public string Narrative { get; set; }
    }

    public class PostingReference
    {
        internal PostingReference(long urn) { URN = urn; }
        public long URN { get; private set; }
    }

    /// <summary>The company's posted purchase entries, or one supplier's.</summary>
    public partial class PostedPurchaseAccountEntries : PersistentObjectCollection<PostedPurchaseAccountEntry>
    {
        private readonly string supplierReference;
        public PostedPurchaseAccountEntries() { }
        internal PostedPurchaseAccountEntries(string supplierReference) { this.supplierReference = supplierReference; }

        protected override IEnumerable<PostedPurchaseAccountEntry> Source
        {
            get { return CompanyStore.Data.PostedPurchaseEntries.Where(e => supplierReference == null || e.SupplierReference == supplierReference); }
        }
    }
}
