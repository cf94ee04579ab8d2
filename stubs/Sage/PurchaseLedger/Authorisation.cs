// Stand-in for the accounting host's API (Sage.Accounting.PurchaseLedger): authorising posted
// purchase invoices that wait for it. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.Accounting.PurchaseLedger.Views;
using Sage.StandIn;

namespace Sage.Accounting.PurchaseLedger
{
    public class PurchaseAuthorisationCoordinatorFactory
    {
        public static PurchaseAuthorisationCoordinatorFactory Factory { get; } = new PurchaseAuthorisationCoordinatorFactory();
        public PurchaseAuthorisationCoordinator CreateNew() { return new PurchaseAuthorisationCoordinator(); }
    }

    /// <summary>Lists the invoices awaiting authorisation for the suppliers from SupplierFrom to SupplierTo.</summary>
    public partial class PurchaseAuthorisationCoordinator
    {
        public Supplier SupplierFrom { get; set; } = new Supplier();
        public Supplier SupplierTo { get; set; } = new Supplier();
        public List<UnauthorisedPurchasesView> PurchaseView { get; private set; } = new List<UnauthorisedPurchasesView>();

        public void Refresh()
        {
            string from = SupplierFrom.Reference ?? "", to = SupplierTo.Reference ?? "";
            PurchaseView = CompanyStore.Data.PostedPurchaseEntries
                .Where(e => e.AwaitingAuthorisation && e.Queried.Length == 0
                    && string.CompareOrdinal(e.SupplierReference, from) >= 0 && string.CompareOrdinal(e.SupplierReference, to) <= 0)
                .Select(e => new UnauthorisedPurchasesView(e)).ToList();
        }
    }

    public class PurchaseAuthorisationInstrument : Sage.ObjectStore.PersistentObject
    {
        private readonly PostedPurchaseAccountEntry entry;
        internal PurchaseAuthorisationInstrument(PostedPurchaseAccountEntry entry) { this.entry = entry; }

        /// <summary>Saves the authorisation: the entry no longer waits.</summary>
        public override void Update()
        {
            entry.AwaitingAuthorisation = false;
            CompanyStore.Save();
        }
    }
}

namespace Sage.Accounting.PurchaseLedger.Views
{
    public class UnauthorisedPurchasesView
    {
        internal UnauthorisedPurchasesView(PostedPurchaseAccountEntry entry) { PostedEntry = entry; }
        public PostedPurchaseAccountEntry PostedEntry { get; private set; }
        public PurchaseAuthorisationInstrument Authorise() { return new PurchaseAuthorisationInstrument(PostedEntry); }
    }
}
