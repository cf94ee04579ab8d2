// Stand-in for the accounting host's API (Sage.Accounting.Stock): stock items, their units and
// warehouse holdings, kept in the stand-in's company data. Not the host's code.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.Stock.StockItem> StockItems { get; set; } = new List<Sage.Accounting.Stock.StockItem>();
    }
}

namespace Sage.Accounting.Stock
{
    public enum UnitTypeEnum { Stock, Buying, Selling }

    public class StockItem
    {
        [XmlAttribute] public long Item { get; set; }
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string NominalAccount { get; set; }
        public List<StockItemUnit> Units { get; set; } = new List<StockItemUnit>();
        public List<WarehouseItem> Warehouses { get; set; } = new List<WarehouseItem>();
    }

    public class StockItemUnit
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public UnitTypeEnum UnitOfMeasureTypeID { get; set; }
    }

    /// <summary>An item's holding in one warehouse.</summary>
    public class WarehouseItem
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public decimal FreeStockAvailable { get; set; }
    }

    public class StockItems
    {
        /// <summary>Null when the company has no item with that code.</summary>
        public StockItem this[string code] { get { return CompanyStore.Data.StockItems.FirstOrDefault(s => s.Code == code); } }
    }
}

namespace Sage.Accounting.Stock.Views
{
    public class Warehouse { public string Name { get; internal set; } }

    public class WarehouseStockItemView
    {
        public long Item { get; internal set; }
        public Warehouse Warehouse { get; internal set; }
        public decimal FreeStockAvailable { get { return WarehouseItem.FreeStockAvailable; } }
        public WarehouseItem WarehouseItem { get; internal set; }
    }

    public class WarehouseStockItemViews : PersistentObjectCollection<WarehouseStockItemView>
    {
        protected override IEnumerable<WarehouseStockItemView> Source
        {
            get
            {
                return CompanyStore.Data.StockItems.SelectMany(s => s.Warehouses.Select(w =>
                    new WarehouseStockItemView { Item = s.Item, Warehouse = new Warehouse { Name = w.Name }, WarehouseItem = w }));
            }
        }
    }

    public class StockItemUnitView
    {
        public long ItemID { get; internal set; }
        public UnitTypeEnum UnitOfMeasureTypeID { get { return StockItemUnit.UnitOfMeasureTypeID; } }
        public string Name { get { return StockItemUnit.Name; } }
        public StockItemUnit StockItemUnit { get; internal set; }
    }

    public class StockItemUnitViews : PersistentObjectCollection<StockItemUnitView>
    {
        protected override IEnumerable<StockItemUnitView> Source
        {
            get { return CompanyStore.Data.StockItems.SelectMany(s => s.Units.Select(u => new StockItemUnitView { ItemID = s.Item, StockItemUnit = u })); }
        }
    }
}
