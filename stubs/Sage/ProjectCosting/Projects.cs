// Stand-in for the accounting host's API (Sage.Accounting.ProjectCosting): projects, their cost
// items, and the project analysis of purchase invoices and credit notes. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.TaxModule;
using Sage.Accounting.TradeLedger;
using Sage.ObjectStore;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.ProjectCosting.PCProject> Projects { get; set; } = new List<Sage.Accounting.ProjectCosting.PCProject>();
        public List<Sage.Accounting.ProjectCosting.PCProjectCostItem> ProjectCostItems { get; set; } = new List<Sage.Accounting.ProjectCosting.PCProjectCostItem>();
    }
}

namespace Sage.Accounting.ProjectCosting
{
    public class PCProjectItem
    {
        [XmlAttribute] public long PCProjectItemID { get; set; }
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string Description { get; set; }
    }

    /// <summary>A project; an empty one (no Code) stands for "no project".</summary>
    public class PCProject : PCProjectItem
    {
        [XmlAttribute] public string Name { get; set; }
    }

    /// <summary>A cost item of a project (ProjectCode names it).</summary>
    public class PCProjectCostItem : PCProjectItem
    {
        [XmlAttribute] public string ProjectCode { get; set; }
        [XmlAttribute] public string Title { get; set; }

        public PCProject GetProject() { return PCProjectFactory.Factory.Fetch(ProjectCode) ?? new PCProject(); }
    }

    public class PCProjectFactory
    {
        public static PCProjectFactory Factory { get; } = new PCProjectFactory();
        /// <summary>Null when the company has no such project.</summary>
        public PCProject Fetch(string code) { return CompanyStore.Data.Projects.FirstOrDefault(p => p.Code == code); }
    }

    public class PCProjectCostItems : PersistentObjectCollection<PCProjectCostItem>
    {
        protected override IEnumerable<PCProjectCostItem> Source { get { return CompanyStore.Data.ProjectCostItems; } }
    }

    public class PCProjectCostItemsFactory
    {
        public static PCProjectCostItemsFactory Factory { get; } = new PCProjectCostItemsFactory();
        public PCProjectCostItems CreateNew() { return new PCProjectCostItems(); }
    }
}

namespace Sage.Accounting.ProjectCosting.Integration
{
    /// <summary>The project analysis of one instrument; posted with it.</summary>
    public class PCProjectAnalysisCoordinator
    {
        internal PCProjectAnalysisCoordinator(TradingInstrument instrument) { Instrument = instrument; }
        internal TradingInstrument Instrument { get; private set; }
        public bool UseDetails { get; set; }
        public string TransactionAnalysisHeading { get; set; }
        public AnalysisItems<PCProjectCostAnalysisItem> ProjectAnalysisItems { get; } = new AnalysisItems<PCProjectCostAnalysisItem>();

        internal IEnumerable<PostedAnalysis> Posted()
        {
            return ProjectAnalysisItems.Cast<PCProjectCostAnalysisItem>().Select(i => new PostedAnalysis
            {
                Code = i.Project.Code + "/" + i.ProjectCostItem.Code, Goods = i.GoodsValue, Quantity = i.Quantity, Narrative = TransactionAnalysisHeading
            });
        }
    }

    public class PCProjectPurchaseInvoiceAnalysisCoordinator : PCProjectAnalysisCoordinator
    {
        internal PCProjectPurchaseInvoiceAnalysisCoordinator(TradingInstrument instrument) : base(instrument) { }
    }

    public class PCProjectPurchaseCreditNoteAnalysisCoordinator : PCProjectAnalysisCoordinator
    {
        internal PCProjectPurchaseCreditNoteAnalysisCoordinator(TradingInstrument instrument) : base(instrument) { }
    }

    public class PCProjectPurchaseInvoiceAnalysisCoordinatorFactory
    {
        public static PCProjectPurchaseInvoiceAnalysisCoordinatorFactory Factory { get; } = new PCProjectPurchaseInvoiceAnalysisCoordinatorFactory();
        public PCProjectPurchaseInvoiceAnalysisCoordinator CreateNew(TradingInstrument instrument)
        {
            return (PCProjectPurchaseInvoiceAnalysisCoordinator)instrument.GetExtension(typeof(PCProjectAnalysisCoordinator));
        }
    }

    public class PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory
    {
        public static PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory Factory { get; } = new PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory();
        public PCProjectPurchaseCreditNoteAnalysisCoordinator CreateNew(TradingInstrument instrument)
        {
            return (PCProjectPurchaseCreditNoteAnalysisCoordinator)instrument.GetExtension(typeof(PCProjectAnalysisCoordinator));
        }
    }

    /// <summary>One project line: Validate refuses a line without a project or with a cost item of another project.</summary>
    public class PCProjectCostAnalysisItem
    {
        public PCProject Project { get; set; }
        public PCProjectCostItem ProjectCostItem { get; set; }
        public decimal Quantity { get; set; }
        public decimal GoodsValue { get; set; }
        public TaxCode TaxCode { get; set; }

        public void Validate()
        {
            if (Project == null || string.IsNullOrEmpty(Project.Code)) throw new InvalidOperationException("The project line has no project");
            if (ProjectCostItem == null || ProjectCostItem.ProjectCode != Project.Code)
                throw new InvalidOperationException("The cost item is not one of project " + Project.Code);
        }
    }
}
