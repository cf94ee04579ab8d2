// Stand-in for the accounting host's API (Sage.Accounting.Common): nominal account codes. Not the
// host's code.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sage.StandIn;

namespace Sage.StandIn
{
    public partial class CompanyData
    {
        /// <summary>The nominal accounts the company has, as account, cost centre and department.</summary>
        public List<Sage.Accounting.Common.NominalSpecification> NominalAccounts { get; set; } = new List<Sage.Accounting.Common.NominalSpecification>();
    }
}

namespace Sage.Accounting.Common
{
    /// <summary>A nominal account code: account, cost centre and department (blank parts are a space).</summary>
    public class NominalSpecification
    {
        private static long lastInstance;

        public NominalSpecification() { InstanceID = ++lastInstance; }

        [XmlAttribute] public string Account { get; set; }
        [XmlAttribute] public string CostCentre { get; set; }
        [XmlAttribute] public string Department { get; set; }
        [XmlIgnore] public long InstanceID { get; private set; }

        internal string Code { get { return Account + "-" + Part(CostCentre) + "-" + Part(Department); } }

        /// <summary>Whether the active company has this account.</summary>
        internal bool Exists { get { return CompanyStore.Data.NominalAccounts.Any(n => n.Code == Code); } }

        private static string Part(string s) { return string.IsNullOrWhiteSpace(s) ? "" : s.Trim(); }

        public override string ToString() { return Code; }
    }

    public class NominalSpecificationFactory
    {
        public static NominalSpecificationFactory Factory { get; } = new NominalSpecificationFactory();

        /// <summary>Makes the code without checking it; posting checks that the company has it.</summary>
        public NominalSpecification CreateNew(string account, string costCentre, string department)
        {
            return new NominalSpecification { Account = account == null ? null : account.Trim(), CostCentre = costCentre, Department = department };
        }
    }
}
