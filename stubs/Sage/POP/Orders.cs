// Stand-in for the accounting host's API (Sage.Accounting.POP): purchase orders, their lines and
// the goods received against them, kept in the stand-in's company data. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Sage.Accounting.Common;
using Sage.Accounting.ProjectCosting;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public POPSettings POPSettings { get; set; } = new POPSettings();
        public long LastOrderNo { get; set; }
        public long LastLineID { get; set; }
        public List<Sage.Accounting.POP.POPOrder> POPOrders { get; set; } = new List<Sage.Accounting.POP.POPOrder>();
        public List<Sage.Accounting.POP.POPReceiptReturnLine> GoodsReceived { get; set; } = new List<Sage.Accounting.POP.POPReceiptReturnLine>();

        internal IEnumerable<Sage.Accounting.POP.POPOrderReturnLine> OrderLines { get { return POPOrders.SelectMany(o => o.Lines); } }
    }

    public class POPSettings
    {
        /// <summary>On: invoices match order lines themselves; off: they match the goods received against them.</summary>
        public bool MatchInvCredToOrdRetOnly { get; set; }
        public bool RecordCancelledOrdLines { get; set; }
    }

    internal static class Copy
    {
        /// <summary>Copies the public read/write properties of a stored record into another object of its type.</summary>
        internal static void Into(object from, object to)
        {
            foreach (PropertyInfo p in to.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
                p.SetValue(to, p.GetValue(from, null), null);
        }
    }
}

namespace Sage.Accounting.POP
{
    public enum POPOrderStatus { Entered, Confirmed, Live }

    /// <summary>A purchase order. A new one enters the company data on its first Update.</summary>
    public partial class POPOrder : PersistentObject
    {
        [XmlAttribute] public string DocumentNo { get; set; }
        [XmlAttribute] public string SupplierReference { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime RequestedDeliveryDate { get; set; }
        public string SupplierDocumentNo { get; set; }
        public POPOrderStatus Status { get; set; }
        [XmlArrayItem(typeof(POPStandardItemLine)), XmlArrayItem(typeof(POPCommentLine))]
        public List<POPOrderReturnLine> Lines { get; set; } = new List<POPOrderReturnLine>();

        [XmlIgnore]
        public Supplier Supplier
        {
            get { return SupplierReference == null ? new Supplier() : SupplierFactory.Factory.Fetch(SupplierReference); }
            set { SupplierReference = value.Reference; }
        }

        /// <summary>Gives the order the company's next order number.</summary>
        public void ResetDocumentNo() { DocumentNo = (++CompanyStore.Data.LastOrderNo).ToString("D10"); }

        public override void Update()
        {
            var data = CompanyStore.Data;
            if (!data.POPOrders.Contains(this)) data.POPOrders.Add(this);
            foreach (var line in Lines) line.Number(this);
            CompanyStore.Save();
        }

        public void Confirm() { Status = POPOrderStatus.Confirmed; Update(); }

        /// <summary>Makes the order live: its lines can be received and invoiced.</summary>
        public void Post() { Status = POPOrderStatus.Live; Update(); }
    }

    public class POPOrders : PersistentObjectCollection<POPOrder>
    {
        protected override IEnumerable<POPOrder> Source { get { return CompanyStore.Data.POPOrders; } }
    }

    /// <summary>A line of an order; Read fills it from the stored line with that key.</summary>
    public partial class POPOrderReturnLine : PersistentObject
    {
        [XmlAttribute] public long LineID { get; set; }
        [XmlAttribute] public int PrintSequenceNumber { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public decimal LineQuantity { get; set; }
        public decimal UnitBuyingPrice { get; set; }
        public string NominalAccount { get; set; }
        public string NominalCostCentre { get; set; }
        public string NominalDepartment { get; set; }
        public string ProjectCode { get; set; }
        public long ProjectCostItemID { get; set; }
        /// <summary>How much of the line invoices have taken (credit notes give it back).</summary>
        public decimal InvoicedQuantity { get; set; }

        private NominalSpecification nominal;

        [XmlIgnore] public DbKey PrimaryKey { get { return LineID; } }

        [XmlIgnore]
        public NominalSpecification NominalSpecification
        {
            get
            {
                if (nominal == null || nominal.Account != NominalAccount || nominal.CostCentre != NominalCostCentre || nominal.Department != NominalDepartment)
                    nominal = NominalSpecificationFactory.Factory.CreateNew(NominalAccount, NominalCostCentre, NominalDepartment);
                return nominal;
            }
        }

        [XmlIgnore] public POPOrder POPOrderReturn
        {
            get { return CompanyStore.Data.POPOrders.FirstOrDefault(o => o.Lines.Any(l => l.LineID == LineID)) ?? order; }
            set { order = value; }
        }
        private POPOrder order;

        public void Read(DbKey key)
        {
            var stored = CompanyStore.Data.OrderLines.FirstOrDefault(l => l.LineID == key.GetLong());
            if (stored == null) throw new ObjectNotFoundException("Order line " + key.GetLong() + " not found");
            Copy.Into(stored, this);
        }

        /// <summary>The stored line itself (Read makes a copy).</summary>
        internal POPOrderReturnLine Stored { get { return CompanyStore.Data.OrderLines.First(l => l.LineID == LineID); } }

        internal void Number(POPOrder owner)
        {
            if (LineID == 0) LineID = ++CompanyStore.Data.LastLineID;
            PrintSequenceNumber = owner.Lines.IndexOf(this) + 1;
        }
    }

    public class POPCommentLine : POPOrderReturnLine { }

    public enum POPDeliveryAddressTypeEnum { Warehouse, Client }

    public class POPOrdReturnLineDelAddress
    {
        public POPDeliveryAddressTypeEnum DeliveryAddressType { get; set; }
        public int Source { get; set; }
        public string PostalName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string PostCode { get; set; }
    }

    /// <summary>A stock item line: the item gives its code, description and nominal.</summary>
    public class POPStandardItemLine : POPOrderReturnLine
    {
        public bool DeliveryDirectFromSupplier { get; set; }
        public POPOrdReturnLineDelAddress DirectDeliveryAddress { get; set; } = new POPOrdReturnLineDelAddress();
        public string Warehouse { get; set; }
        public string BuyingUnitName { get; set; }

        [XmlIgnore]
        public StockItem Item
        {
            get { return new StockItems()[ItemCode]; }
            set { ItemCode = value.Code; ItemDescription = value.Name; NominalAccount = value.NominalAccount; }
        }

        [XmlIgnore] public WarehouseItem WarehouseItem { set { Warehouse = value.Name; } }
        [XmlIgnore] public StockItemUnit BuyingUnit { set { BuyingUnitName = value.Name; } }

        /// <summary>Saves the line into its order.</summary>
        public void Post(bool recordCancelledLines)
        {
            POPOrder owner = POPOrderReturn;
            if (!owner.Lines.Contains(this)) owner.Lines.Add(this);
            owner.Update();
        }
    }

    /// <summary>Goods received (GRN) or returned against an order line.</summary>
    public class POPReceiptReturnLine : PersistentObject
    {
        [XmlAttribute] public long ID { get; set; }
        [XmlAttribute] public string GRNNo { get; set; }
        [XmlAttribute] public long OrderLineID { get; set; }
        [XmlAttribute] public decimal ReceiptReturnQuantity { get; set; }
        [XmlAttribute] public decimal InvoicedQuantity { get; set; }

        [XmlIgnore] public POPOrderReturnLine POPOrderReturnLine { get { return CompanyStore.Data.OrderLines.FirstOrDefault(l => l.LineID == OrderLineID); } }

        public void Read(long id)
        {
            var stored = CompanyStore.Data.GoodsReceived.FirstOrDefault(g => g.ID == id);
            if (stored == null) throw new ObjectNotFoundException("Goods received line " + id + " not found");
            Copy.Into(stored, this);
        }
    }

    public class POPLedgerSetting
    {
        private readonly POPSettings settings;
        internal POPLedgerSetting(POPSettings settings) { this.settings = settings; }
        public bool MatchInvCredToOrdRetOnly { get { return settings.MatchInvCredToOrdRetOnly; } }
        public bool RecordCancelledOrdLines { get { return settings.RecordCancelledOrdLines; } }
    }

    public class POPLedger
    {
        public static POPLedger CreateNew() { return new POPLedger(); }
        public POPLedgerSetting Setting { get { return new POPLedgerSetting(CompanyStore.Data.POPSettings); } }
    }

    /// <summary>The project details of order lines; an empty project and cost item when a line has none.</summary>
    public class POPOrderLineCoordinator
    {
        private readonly POPOrderReturnLine line;
        internal POPOrderLineCoordinator(POPOrderReturnLine line) { this.line = line; }

        public PCProject Project { get { return (line == null ? null : PCProjectFactory.Factory.Fetch(line.ProjectCode)) ?? new PCProject(); } }

        public PCProjectCostItem ProjectCostItem
        {
            get { return (line == null ? null : CompanyStore.Data.ProjectCostItems.FirstOrDefault(c => c.PCProjectItemID == line.ProjectCostItemID && line.ProjectCostItemID != 0)) ?? new PCProjectCostItem(); }
        }
    }

    public class POPOrderLineCoordinatorFactory
    {
        public static POPOrderLineCoordinatorFactory Factory { get; } = new POPOrderLineCoordinatorFactory();
        public POPOrderLineCoordinator CreateNew(ArrayList lines) { return new POPOrderLineCoordinator(lines.OfType<POPOrderReturnLine>().FirstOrDefault()); }
    }
}

namespace Sage.Accounting.ProjectCosting
{
    /// <summary>A project entry made by an order line that carries a project (SourceEntryID is the line's key).</summary>
    public class PCProjectEntry
    {
        public long SourceEntryID { get; internal set; }
        public string ProjectCode { get; internal set; }
        public long ProjectCostItemID { get; internal set; }
    }

    public class PCProjectEntries : PersistentObjectCollection<PCProjectEntry>
    {
        protected override IEnumerable<PCProjectEntry> Source
        {
            get
            {
                return CompanyStore.Data.OrderLines.Where(l => !string.IsNullOrEmpty(l.ProjectCode))
                    .Select(l => new PCProjectEntry { SourceEntryID = l.LineID, ProjectCode = l.ProjectCode, ProjectCostItemID = l.ProjectCostItemID });
            }
        }
    }

    public class PCProjectEntriesFactory
    {
        public static PCProjectEntriesFactory Factory { get; } = new PCProjectEntriesFactory();
        public PCProjectEntries CreateNew() { return new PCProjectEntries(); }
    }
}
