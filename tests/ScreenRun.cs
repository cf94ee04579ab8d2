using System.IO;
using System.Text.RegularExpressions;

namespace Tests
{
    /// <summary>
    /// The screen amendments (003) as the README runs them: the host example with the shipped ini
    /// (its log, barcode folder and archive tool put in the test folder, SwitchButton on) and changes.
    /// </summary>
    public class ScreenRun : Run
    {
        public string LogFile { get { return Path.Combine(Dir, "screens.log"); } }
        public string Barcodes { get { return Path.Combine(Dir, "barcodes"); } }
        public string Ini { get { return Path.Combine(Dir, "cpf", "ElviRa", "Sage200ini.ini"); } }

        /// <summary>changes: "[Section]Key=Value", each replacing that key's value in that section.</summary>
        public ScreenRun(params string[] changes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Ini));
            Directory.CreateDirectory(Path.Combine(Dir, "archive"));
            File.Copy(Path.Combine(Root, "stubs", "DbCsQuery", "archive", "PURCHASE_INVOICES.tsv"), Path.Combine(Dir, "archive", "PURCHASE_INVOICES.tsv"));
            foreach (string type in new[] { "Purchase_Orders", "GRNs", "Purchase_Invoice", "Purchase_Invoices", "Sales_Orders", "Despatch_Notes" })
                Directory.CreateDirectory(Path.Combine(Barcodes, type));
            string ini = File.ReadAllText(Path.Combine(Root, "003_V1ScreenMods", "ElviRa", "Sage200ini.ini"));
            string dbcsquery = Path.Combine(Root, "stubs", "DbCsQuery", "bin", "Debug", "DbCsQuery.exe");
            foreach (string c in new[] { "[General]LogFile=" + LogFile, "[Barcodes]BarcodeFileLocation=" + Barcodes, "[DbArchive]DbCsQuery=" + dbcsquery, "[DbArchive]SwitchButton=Y" })
                ini = Change(ini, c);
            foreach (string c in changes) ini = Change(ini, c);
            File.WriteAllText(Ini, ini);
            Env["CommonProgramFiles"] = Path.Combine(Dir, "cpf");
            Env["DBARCHIVE_DATA"] = Path.Combine(Dir, "archive");
        }

        static string Change(string ini, string change)
        {
            if (change.Length == 0) return ini;
            var m = Regex.Match(change, @"^\[(\w+)\](\w+)=(.*)$");
            var r = new Regex(@"(\[" + m.Groups[1].Value + @"\][^\[]*?^" + m.Groups[2].Value + "=)[^\r\n]*", RegexOptions.Multiline);
            return r.Replace(ini, x => x.Groups[1].Value + m.Groups[3].Value, 1);
        }

        /// <summary>Runs the host example on a screen with steps and returns what it printed.</summary>
        public string Host(string screenAndSteps) { return Output += Exe("ScreenHost.exe", screenAndSteps); }

        /// <summary>All the host printed in this run.</summary>
        public string Output = "";

        /// <summary>Fails unless the log has the text, showing what the host printed.</summary>
        public void Logged(string text) { Xunit.Assert.True(Log.Contains(text), "Not in the log: " + text + "\nHost printed:\n" + Output); }

        public string Log { get { return File.Exists(LogFile) ? File.ReadAllText(LogFile) : ""; } }

        /// <summary>The lines of the barcode request file for a document, or null when there is none.</summary>
        public string[] Barcode(string type, string number)
        {
            string f = Path.Combine(Barcodes, type, number + ".txt");
            return File.Exists(f) ? File.ReadAllLines(f) : null;
        }
    }
}
