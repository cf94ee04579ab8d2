/*
 * Carries one project costing line from the upload file. Posting looks up the project by
 * ProjectCode and the cost item by ItemId, then uses ProjectQty, ProjectAmount and ProjectTaxCode.
 */
namespace V1Sage200InvoiceUpload.TempObjects
{
    public class ProjectItem
    {
        public string ProjectCode { get; set; }
        public string ItemId { get; set; }
        public string ProjectNarrative { get; set; }
        public decimal ProjectQty { get; set; }
        public string ProjectAccount { get; set; }
        public string ProjectCC { get; set; }
        public string ProjectDept { get; set; }
        /// <summary>
        /// Held as text but passed through Convert.ToInt16 when posted, so it must be a whole
        /// number within short range.
        /// </summary>
        public string ProjectTaxCode { get; set; }
        public decimal ProjectTaxAmount { get; set; }
        public decimal ProjectAmount { get; set; }
    }
}
