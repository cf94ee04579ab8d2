// Stand-in for the accounting host's API (Sage.Accounting.TaxModule): the company's tax codes.
// Not the host's code.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        public List<Sage.Accounting.TaxModule.TaxCode> TaxCodes { get; set; } = new List<Sage.Accounting.TaxModule.TaxCode>();
    }
}

namespace Sage.Accounting.TaxModule
{
    public class TaxCode
    {
        [XmlAttribute] public short Code { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public decimal Rate { get; set; }
    }

    public class TaxModule
    {
        public List<TaxCode> TaxCodes { get { return CompanyStore.Data.TaxCodes; } }
    }

    public class TaxModuleFactory
    {
        public static TaxModuleFactory Factory { get; } = new TaxModuleFactory();
        public TaxModule Fetch() { return new TaxModule(); }
    }

    public class TaxCodeFactory
    {
        public static TaxCodeFactory Factory { get; } = new TaxCodeFactory();
        /// <summary>Null when the company has no such code.</summary>
        public TaxCode FetchTaxCodeWithCode(short code) { return CompanyStore.Data.TaxCodes.FirstOrDefault(t => t.Code == code); }
    }
}
