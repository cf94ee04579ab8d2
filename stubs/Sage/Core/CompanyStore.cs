// Part of the stand-in for the accounting host: where its company data lives. Each company is one
// XML file (company*.xml) in the folder that the environment variable SAGE_DATA names; it is read
// on Connect and written on each save, so one program sees what another posted. Not the host's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Sage.StandIn
{
    /// <summary>The records of one company, as its file holds them.</summary>
    [XmlRoot("Company")]
    public partial class CompanyData
    {
        [XmlAttribute] public int Number { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>When true, posted purchase invoices wait for authorisation.</summary>
        public bool AuthorisePurchaseInvoices { get; set; }
        public long LastURN { get; set; }

        [XmlIgnore] internal string FileName;

        internal long NextURN() { return ++LastURN; }
    }

    public static class CompanyStore
    {
        public const string DataFolderVariable = "SAGE_DATA";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CompanyData));

        internal static List<CompanyData> Companies = new List<CompanyData>();
        internal static CompanyData active;

        /// <summary>The active company's data; using it with no company active is an error of the caller.</summary>
        internal static CompanyData Data
        {
            get
            {
                if (active == null) throw new Sage.ObjectStore.DatabaseException("No active company");
                return active;
            }
        }

        internal static void Load()
        {
            string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new InvalidOperationException("The company data folder (" + DataFolderVariable + "='" + folder + "') does not exist");
            Companies = Directory.GetFiles(folder, "company*.xml").OrderBy(f => f).Select(Read).ToList();
            active = null;
        }

        private static CompanyData Read(string file)
        {
            using (var reader = File.OpenRead(file))
            {
                var data = (CompanyData)serializer.Deserialize(reader);
                data.FileName = file;
                return data;
            }
        }

        internal static void Activate(int number)
        {
            active = number == 0 ? null : Reread(Companies.First(c => c.Number == number));
        }

        private static CompanyData Reread(CompanyData data)
        {
            var fresh = Read(data.FileName);
            Companies[Companies.IndexOf(data)] = fresh;
            return fresh;
        }

        /// <summary>Writes the active company, unless a transaction is open: then its Commit does.</summary>
        internal static void Save()
        {
            if (Sage.ObjectStore.PersistentObjectTransaction.Current != null) return;
            var data = Data;
            string temp = data.FileName + ".tmp";
            using (var writer = File.Create(temp)) serializer.Serialize(writer, data);
            File.Copy(temp, data.FileName, true);
            File.Delete(temp);
        }

        /// <summary>Drops unsaved changes by reading the active company again.</summary>
        internal static void Reload()
        {
            if (active != null) active = Reread(active);
        }
    }
}
