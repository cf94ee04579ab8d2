// Stand-in for the accounting host's API (Sage.Accounting.TradeLedger and PurchaseLedger): purchase
// invoice and credit note instruments, posted into the stand-in's company data. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.Exceptions;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.TaxModule;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.Accounting.TradeLedger
{
    public abstract partial class TradingInstrument : PersistentObject
    {
        private readonly Dictionary<Type, object> extensions = new Dictionary<Type, object>();

        /// <summary>The extension of that type attached to this instrument (made on first use).</summary>
        public object GetExtension(Type type)
        {
            object e;
            if (!extensions.TryGetValue(type, out e) && (e = CreateExtension(type)) != null) extensions[type] = e;
            return e;
        }

        internal virtual object CreateExtension(Type type) { return null; }

        internal IEnumerable<object> Extensions { get { return extensions.Values; } }
    }

    /// <summary>An invoice or credit note: a header, nominal and tax analysis; Update posts it.</summary>
    public abstract partial class TradingNotificationInstrument : TradingInstrument
    {
        protected TradingNotificationInstrument()
        {
            // a new instrument holds one empty line of each analysis, as the entry screens do
            NominalAnalysisItems.AddNew();
            TaxAnalysisItems.AddNew();
        }

        internal abstract long PostedEntryType { get; }
        /// <summary>Run once the entry is posted, inside the same save (order matching counts invoiced lines here).</summary>
        internal Action<PostedPurchaseAccountEntry> AfterPosting;

        public Supplier Supplier { get; set; }
        public DateTime InstrumentDate { get; set; }
        public string InstrumentNo { get; set; }
        public string SecondReferenceNo { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }
        public int DiscountDays { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal DiscountValue { get; set; }
        public string Queried { get; set; }
        public bool SuppressExceedsCreditLimitException { get; set; }
        public bool SuppressInvCredAccountOnHoldException { get; set; }
        public CurrencyRate DocumentToBaseCurrencyRate { get; } = new CurrencyRate();
        public NominalAnalysisItems NominalAnalysisItems { get; } = new NominalAnalysisItems();
        public TaxAnalysisItems TaxAnalysisItems { get; } = new TaxAnalysisItems();

        public decimal NominalAnalysisTotal { get { return NominalAnalysisItems.Cast<NominalAnalysisItem>().Sum(n => n.Amount); } }
        /// <summary>The tax the tax analysis adds up to.</summary>
        public decimal CoreTaxValue { get { return TaxAnalysisItems.Cast<TaxAnalysisItem>().Sum(t => t.TaxAmount); } }

        public PostedPurchaseAccountEntry ActualPostedAccountEntry { get; private set; }
        /// <summary>Before posting, the URN the instrument will be given.</summary>
        public PostingReference PostingReference { get { return ActualPostedAccountEntry == null ? new PostingReference(CompanyStore.Data.LastURN + 1) : ActualPostedAccountEntry.PostingReference; } }

        /// <summary>
        /// Posts the instrument: checks the supplier and every nominal code against the company
        /// (an unknown code is refused with Ex10010Exception), gives it the next URN and records
        /// the posted entry with its analysis.
        /// </summary>
        public override void Update()
        {
            if (ActualPostedAccountEntry != null) throw new InvalidOperationException("The instrument is already posted");
            if (Supplier == null || Supplier.PLSupplierAccount.IsNull) throw new InvalidOperationException("No supplier on the instrument");
            var data = CompanyStore.Data;
            var nominals = NominalAnalysisItems.Cast<NominalAnalysisItem>().Where(n => n.NominalSpecification != null || n.Amount != 0).ToList();
            foreach (var n in nominals)
                if (n.NominalSpecification == null || !n.NominalSpecification.Exists)
                    throw new Ex10010Exception("Nominal account " + n.NominalSpecification + " does not exist");
            var taxes = TaxAnalysisItems.Cast<TaxAnalysisItem>().Where(t => t.TaxCode != null || t.TaxAmount != 0 || t.Goods != 0).ToList();
            if (taxes.Any(t => t.TaxCode == null)) throw new InvalidOperationException("A tax analysis line has no tax code");

            var entry = new PostedPurchaseAccountEntry
            {
                URN = data.NextURN(),
                SupplierReference = Supplier.Reference,
                EntryType = PostedEntryType,
                InstrumentNo = InstrumentNo,
                SecondReferenceNo = SecondReferenceNo,
                InstrumentDate = InstrumentDate,
                DocumentNetValue = NetValue,
                DocumentTaxValue = TaxValue,
                DocumentGrossValue = NetValue + TaxValue,
                Queried = Queried,
                AwaitingAuthorisation = PostedEntryType == PostedPurchaseAccountEntry.InvoiceType && data.AuthorisePurchaseInvoices,
                NominalAnalysis = nominals.Select(n => new PostedAnalysis { Code = n.NominalSpecification.ToString(), Amount = n.Amount, Narrative = n.Narrative }).ToList(),
                TaxAnalysis = taxes.Select(t => new PostedAnalysis { Code = t.TaxCode.Code.ToString(), Goods = t.Goods, Amount = t.TaxAmount }).ToList(),
            };
            foreach (var project in Extensions.OfType<Sage.Accounting.ProjectCosting.Integration.PCProjectAnalysisCoordinator>())
                entry.ProjectAnalysis.AddRange(project.Posted());
            data.PostedPurchaseEntries.Add(entry);
            if (AfterPosting != null) AfterPosting(entry);
            ActualPostedAccountEntry = entry;
            CompanyStore.Save();
        }
    }

    public class CurrencyRate
    {
        /// <summary>Document to base currency; CurrencyToRate is the same rate.</summary>
        public decimal ExchangeRate { get; set; } = 1m;
        public decimal CurrencyToRate { get { return ExchangeRate; } set { ExchangeRate = value; } }
    }

    /// <summary>A list of analysis lines: [i], Count, AddNew, Clear.</summary>
    public class AnalysisItems<T> : IEnumerable where T : new()
    {
        protected readonly List<T> items = new List<T>();
        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public virtual T AddNew() { var item = new T(); items.Add(item); return item; }
        public void Clear() { items.Clear(); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class NominalAnalysisItems : AnalysisItems<NominalAnalysisItem>
    {
        internal NominalAnalysisItem Add(NominalSpecification spec, decimal amount)
        {
            var item = new NominalAnalysisItem { NominalSpecification = spec, Amount = amount };
            items.Add(item);
            return item;
        }
    }

    public class NominalAnalysisItem
    {
        private static long lastInstance = 1000000;
        public NominalAnalysisItem() { InstanceID = ++lastInstance; }

        public long InstanceID { get; private set; }
        public NominalSpecification NominalSpecification { get; set; }
        public decimal Amount { get; set; }
        public string Narrative { get; set; }
    }

    public class TaxAnalysisItems : AnalysisItems<TaxAnalysisItem> { }

    public class TaxAnalysisItem
    {
        public TaxCode TaxCode { get; set; }
        public decimal Goods { get; set; }
        public decimal TaxAmount { get; set; }
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    using Sage.Accounting.ProjectCosting.Integration;

    public class PurchaseInvoiceInstrument : Sage.Accounting.TradeLedger.TradingNotificationInstrument
    {
        internal override long PostedEntryType { get { return PostedPurchaseAccountEntry.InvoiceType; } }

        internal override object CreateExtension(Type type)
        {
            return type == typeof(PCProjectAnalysisCoordinator) ? new PCProjectPurchaseInvoiceAnalysisCoordinator(this) : null;
        }
    }

    public class PurchaseCreditNoteInstrument : Sage.Accounting.TradeLedger.TradingNotificationInstrument
    {
        internal override long PostedEntryType { get { return PostedPurchaseAccountEntry.CreditNoteType; } }

        internal override object CreateExtension(Type type)
        {
            return type == typeof(PCProjectAnalysisCoordinator) ? new PCProjectPurchaseCreditNoteAnalysisCoordinator(this) : null;
        }
    }

    public class PurchaseInvoiceInstrumentFactory
    {
        public static PurchaseInvoiceInstrumentFactory Factory { get; } = new PurchaseInvoiceInstrumentFactory();
        public PurchaseInvoiceInstrument CreateNew() { return new PurchaseInvoiceInstrument(); }
    }

    public class PurchaseCreditNoteInstrumentFactory
    {
        public static PurchaseCreditNoteInstrumentFactory Factory { get; } = new PurchaseCreditNoteInstrumentFactory();
        public PurchaseCreditNoteInstrument CreateNew() { return new PurchaseCreditNoteInstrument(); }
    }
}

namespace Sage.Accounting.Exceptions
{
    /// <summary>The host's refusal of a nominal account it does not have.</summary>
    public class Ex10010Exception : Exception { public Ex10010Exception(string message) : base(message) { } }
    public class Ex20450Exception : Exception { public Ex20450Exception(string message) : base(message) { } }
    public class Ex20451Exception : Exception { public Ex20451Exception(string message) : base(message) { } }
    public class Ex20522Exception : Exception { public Ex20522Exception(string message) : base(message) { } }
    public class Ex20523Exception : Exception { public Ex20523Exception(string message) : base(message) { } }
    public class Ex20540Exception : Exception { public Ex20540Exception(string message) : base(message) { } }
    public class Ex20541Exception : Exception { public Ex20541Exception(string message) : base(message) { } }
    public class Ex21134Exception : Exception { public Ex21134Exception(string message) : base(message) { } }
}
