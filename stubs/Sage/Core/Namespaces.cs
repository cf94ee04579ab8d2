// Part of the stand-in for the accounting host's API: namespaces that the programs and the screen
// amendments import but from which they call nothing. A using of a namespace resolves only when the
// assembly has a type in it, so each holds one internal marker. Not the host's code.

namespace Sage.Accounting.AccountsCommon { internal static class NamespaceMarker { } }
namespace Sage.Accounting.AccountsModuleAPI { internal static class NamespaceMarker { } }
namespace Sage.Accounting.BankAccountCommon { internal static class NamespaceMarker { } }
namespace Sage.Accounting.BankingModule { internal static class NamespaceMarker { } }
namespace Sage.Accounting.CSV { internal static class NamespaceMarker { } }
namespace Sage.Accounting.CashManagement { internal static class NamespaceMarker { } }
namespace Sage.Accounting.CashManagementSuppliers { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Cashbook { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Commercials { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Common.MediaInfo { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Common.Templating { internal static class NamespaceMarker { } }
namespace Sage.Accounting.DataAccess { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Financials { internal static class NamespaceMarker { } }
namespace Sage.Accounting.PurchaseLedger.Messaging { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Purchases { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Reports { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SOP.Rates { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SOP.Tracking { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SagasManager { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SagasManager.TaskReport.Constants.StatusStrings { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SalesLedger.Messaging { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Setup { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Suspense { internal static class NamespaceMarker { } }
namespace Sage.Accounting.SystemManager { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Templating { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Trade { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Trade.Reports { internal static class NamespaceMarker { } }
namespace Sage.Accounting.UOMWizard { internal static class NamespaceMarker { } }
namespace Sage.Accounting.Utilities { internal static class NamespaceMarker { } }
namespace Sage.Accounting.VersioningModule { internal static class NamespaceMarker { } }
namespace Sage.Common.Collections { internal static class NamespaceMarker { } }
namespace Sage.Common.Collections.Generic { internal static class NamespaceMarker { } }
namespace Sage.Common.Data { internal static class NamespaceMarker { } }
namespace Sage.Common.DataAccess { internal static class NamespaceMarker { } }
namespace Sage.Common.Expressions.Nodes { internal static class NamespaceMarker { } }
namespace Sage.Common.Hosting { internal static class NamespaceMarker { } }
namespace Sage.Common.Modularity { internal static class NamespaceMarker { } }
namespace Sage.Common.ObjectTransport.Client { internal static class NamespaceMarker { } }
namespace Sage.Common.Plugin { internal static class NamespaceMarker { } }
namespace Sage.Common.Serialization { internal static class NamespaceMarker { } }
namespace Sage.Common.Service { internal static class NamespaceMarker { } }
namespace Sage.Common.Syntax { internal static class NamespaceMarker { } }
namespace Sage.Common.Templating.Messaging { internal static class NamespaceMarker { } }
namespace Sage.Common.Templating.Printing { internal static class NamespaceMarker { } }
namespace Sage.Common.Templating.Printing.Documents { internal static class NamespaceMarker { } }
namespace Sage.Common.Tracing { internal static class NamespaceMarker { } }
namespace Sage.Common.UI.Windows { internal static class NamespaceMarker { } }
namespace Sage.MMS.SOP { internal static class NamespaceMarker { } }
namespace Sage.StateEngine { internal static class NamespaceMarker { } }
namespace Sage.Utils { internal static class NamespaceMarker { } }
namespace Sage.Utils.Logic { internal static class NamespaceMarker { } }

namespace Sage.MMS.SAA.Client
{
    /// <summary>The host's report of a session that is no longer valid.</summary>
    public class InvalidSessionException : System.Exception { public InvalidSessionException(string message) : base(message) { } }
}
