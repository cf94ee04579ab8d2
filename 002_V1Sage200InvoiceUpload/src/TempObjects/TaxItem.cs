/*
 * Holds one tax analysis line: a tax code with its goods and tax amounts, which ApplyAnalysis
 * copies onto a posting.
 */
using Sage.Accounting.TaxModule;


namespace V1Sage200InvoiceUpload.TempObjects
{
    public class TaxItem
    {
        public TaxCode TaxCode { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal GoodsAmount { get; set; }
    }
}
