/*
 * Plain data classes for invoice content: project lines, nominal analysis lines, VAT analysis
 * lines, and invoice lines carrying order, GRN and delivery note references. They hold no logic,
 * and every member is a read-write auto-property.
 */
using V1Sage200InvoiceUpload.Feedback;

namespace V1Sage200InvoiceUpload.V1Interface
{
    public class NonPOPProjectLine
    {
        public string ProjectCode { get; set; }
        public string ItemId { get; set; }
        public string ProjectNarrative { get; set; }
        public decimal ProjectAmount { get; set; }
        public string ProjectAccount { get; set; }
        public string ProjectCC { get; set; }
        public string ProjectDept { get; set; }
        public string ProjectTaxCode { get; set; }
        public decimal ProjectTaxAmount { get; set; }
        public decimal ProjectQty { get; set; }

    }


    public class NonPOPNominalLine
    {
        public string Account { get; set; }
        public string Department { get; set; }
        public string CostCentre { get; set; }
        public string Narrative { get; set; }
        public decimal Amount { get; set; }
    }



   


    /// <summary>
    /// Amounts here and below are decimal, so money values keep exact decimal fractions without
    /// binary rounding.
    /// </summary>
    public class DbCVATLine
    {
        public string VATCode { get; set; }
        public decimal VatOn { get; set; }
        public decimal VatAmount { get; set; }  



    }

    /// <summary>
    /// A new instance starts with null strings and zero amounts until each property is assigned.
    /// Quantity and ItemTotalQTY are separate properties, and IsTaken is a string rather than a
    /// bool.
    /// </summary>
    public class DbCInvoiceLine
    {
        public string DelNoteNo { get; set; }
        public string GRN { get; set; }
        public string OrderNo { get; set; }
        public string LineNo { get; set; }
        public string ItemCode { get; set; }
        public string LineTaxCode { get; set; }
        public decimal LineTax { get; set; }
        public decimal LineDiscount { get; set; }
        public string ItemDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal Tax { get; set; }
        public decimal Nett { get; set; }
        public string Project { get; set; }
        public string ProjectItem { get; set; }
        public string OrderNomAcc { get; set; }
        public string OrderNomDept { get; set; }
        public string OrderNomCC { get; set; }
        public decimal ItemTotalQTY { get; set; }

        public string IsTaken { get; set; }



        

    }

}
