/*
 * Holds one nominal analysis line (nominal specification, narrative and amount) for ApplyAnalysis
 * to copy onto a posting.
 */
using Sage.Accounting.Common;

namespace V1Sage200InvoiceUpload.TempObjects
{
    public class NominalItem
    {
        public NominalSpecification NominalSpecification { get; set; }
        public string Narrative { get; set; }
        public decimal Amount { get; set; }
    }
}
