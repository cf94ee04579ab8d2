/*
 * Runs the invoice upload tool as a command, as a debug service and as an installed service, and
 * checks its output, the company data and the archive table. Upload builds the test folder: the
 * shipped ini rewritten to point into it, a copy of the archive table, environment variables that
 * send registry and service records into the folder, and PATH with the archive-query and sc tools
 * found first. Tests then write example XML through Upload.Xml and read back results through
 * Archive, Company and the processed and failed folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>The invoice upload (002) as the README runs it: its ini, the archive table and the stand-ins' tools.</summary>
    public class Upload : Run
    {
        public const string Exe002 = "V1Sage200InvoiceUpload.exe";
        /// <summary>
        /// Written by the constructor from the shipped ini; tests may edit it before posting.
        /// </summary>
        public string Ini { get { return Path.Combine(Dir, "upload.ini"); } }
        /// <summary>
        /// A per-test copy, so rows a post appends never reach the shared original.
        /// </summary>
        public string ArchiveTable { get { return Path.Combine(Dir, "archive", "PURCHASE_INVOICES.tsv"); } }

        /// <summary>
        /// iniFrom is replaced by iniTo once in the ini text; by default that turns LogLevel=1 into
        /// LogLevel=0.
        /// </summary>
        public Upload(string iniFrom = "LogLevel=1", string iniTo = "LogLevel=0")
        {
            // The ini's watched, processed and failed folders must exist before the tool or
            // service runs.
            foreach (string d in new[] { "watch", "processed", "failed", "archive", "registry" })
                Directory.CreateDirectory(Path.Combine(Dir, d));
            File.Copy(Path.Combine(Root, "stubs", "DbCsQuery", "archive", "PURCHASE_INVOICES.tsv"), ArchiveTable);
            // Every "/tmp/v1upload" path in the ini becomes the test folder, so all the tool's
            // files land there.
            File.WriteAllText(Ini, File.ReadAllText(Path.Combine(Root, "002_V1Sage200InvoiceUpload", "V1Sage200InvoiceUpload.ini"))
                .Replace("/tmp/v1upload", Dir).Replace(iniFrom, iniTo));
            Env["DBARCHIVE_DATA"] = Path.Combine(Dir, "archive");
            // Keeps Mono's registry emulation in the test folder, where the install test scans it
            // for passwords.
            Env["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            // Service records land in services.txt, which the install test reads back.
            Env["SC_REGISTRY"] = Path.Combine(Dir, "services.txt");
            // The Unix ":" separator; the stub folders come first, so their tools win over any of
            // the same name.
            Env["PATH"] = Path.Combine(Root, "stubs", "DbCsQuery", "bin", "Debug") + ":" + Path.Combine(Root, "stubs", "sc", "bin", "Debug")
                + ":" + Environment.GetEnvironmentVariable("PATH");
        }

        /// <summary>Writes an example XML into the test folder (name may hold a subfolder) with pairs of texts swapped, returns its path.</summary>
        public string Xml(string name, string example, params string[] swaps)
        {
            string path = Path.Combine(Dir, name);
            string text = File.ReadAllText(Path.Combine(Root, "002_V1Sage200InvoiceUpload", "examples", example + ".xml"));
            // swaps are read in pairs, each first text replaced everywhere by the second, e.g.
            // (">7500<", ">7999<") changes the nominal code.
            for (int i = 0; i < swaps.Length; i += 2) text = text.Replace(swaps[i], swaps[i + 1]);
            // written beside the folder and moved in whole, as a file arrives in the watched folder
            string temp = Path.Combine(Dir, Path.GetFileName(name) + ".tmp");
            File.WriteAllText(temp, text);
            File.Move(temp, path);
            return path;
        }

        public string Archive { get { return File.ReadAllText(ArchiveTable); } }

        /// <summary>
        /// Arguments in the order the tool takes them: XML, two user and password pairs, then the
        /// ini; both paths are quoted for spaces.
        /// </summary>
        public string Post(string xml) { return Exe(Exe002, "\"" + xml + "\" suser spass auser apass \"" + Ini + "\""); }

        /// <summary>Starts the service in-process (-debug), as the README does.</summary>
        public Process DebugService()
        {
            return Start("mono", "\"" + Path.Combine(Bin, Exe002) + "\" -debug -u auser -p apass -g suser -r spass -i \"" + Ini + "\"");
        }

        /// <summary>Waits up to 30 s for a file to appear.</summary>
        public bool Appears(string path)
        {
            // 300 checks 100 ms apart make the 30 s; a file found early ends the wait.
            for (int i = 0; i < 300 && !File.Exists(path); i++) Thread.Sleep(100);
            // Checked once more so a file arriving after the last sleep still counts.
            return File.Exists(path);
        }
    }

    public class UploadTests
    {
        [Fact]
        public void PostsANonOrderInvoiceOnceWritesTheArchiveAndAwaitsAuthorisation()
        {
            using (var run = new Upload())
            {
                string xml = run.Xml("invoice.xml", "invoice");
                // 1004 is the next URN the company data hands out.
                Assert.Contains("SAGEURN=1004", run.Post(xml));
                string company = run.Company(1);
                Assert.Contains("<EntryType>4</EntryType>", company);
                Assert.Contains("Code=\"7500-AD-100\" Amount=\"60.00\"", company);
                Assert.Contains("Code=\"1\" Amount=\"8.00\" Goods=\"40.00\"", company);
                Assert.Contains("Code=\"P001/LAB\" Amount=\"0\" Goods=\"40.00\" Quantity=\"2\"", company);
                // Tab-separated archive row, tying the blob id, company, URN, invoice number and
                // supplier.
                Assert.Contains("0000A2\t1\t1004\tINV-503\tCHR001\tOK", run.Archive);
                // A second post of the same file must be refused.
                Assert.Contains("Invoice already posted", run.Post(xml));
                // The authorising tool prints the URN it authorised.
                Assert.Equal("1004", run.Exe("V1Sage200AuthorisePLInvoice.exe", "1 CHR001 1004 u p").Trim());
            }
        }

        [Fact]
        public void PostsANonOrderCreditNote()
        {
            using (var run = new Upload())
            {
                // A credit note takes the same next URN in a fresh folder but is posted as entry
                // type 5.
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("credit.xml", "credit")));
                Assert.Contains("<EntryType>5</EntryType>", run.Company(1));
                Assert.Contains("0000A4\t1\t1004\tA-81\tACE001\tOK", run.Archive);
            }
        }

        /// <summary>
        /// Each case swaps one text in the good invoice to break it; an empty second text deletes
        /// the first.
        /// </summary>
        [Theory]
        [InlineData("CHR001", "ZZZ999", "Supplier ZZZ999 not found")]
        [InlineData(">7500<", ">7999<", "Unknown nominal account")]
        [InlineData("</Invoice>", "", "Badly formed XML")]
        [InlineData("<BlobId>0000A2</BlobId>", "", "Does not have a node BlobId")]
        [InlineData("Currency>", "Colour>", "Unknown Header node Colour")]
        [InlineData(">P001<", ">P009<", "Did not find the project P009")]
        public void RefusesAFileItCannotPost(string from, string to, string message)
        {
            using (var run = new Upload())
            {
                string output = run.Post(run.Xml("bad.xml", "invoice", from, to));
                Assert.Contains(message, output);
                // A refused file must neither be posted nor reach the archive.
                Assert.DoesNotContain("SAGEURN", output);
                Assert.DoesNotContain("1004", run.Archive);
            }
        }

        [Fact]
        public void PostsAProjectLineToTheCostItemOfItsProject()
        {
            using (var run = new Upload())
            {
                string file = Path.Combine(run.Data, "company1.xml");
                // Adds an EQP cost item to project P002 so a line moved to that project can
                // resolve.
                File.WriteAllText(file, File.ReadAllText(file).Replace("</ProjectCostItems>", "<PCProjectCostItem PCProjectItemID=\"11\" Code=\"EQP\" ProjectCode=\"P002\" /></ProjectCostItems>"));
                Assert.Contains("SAGEURN=1004", run.Post(run.Xml("invoice.xml", "invoice", ">P001<", ">P002<")));
                Assert.Contains("Code=\"P002/EQP\"", run.Company(1));
            }
        }

        [Theory]
        [InlineData("DbArchive_Write_Port=31418", "DbArchive_Write_Port=abc", "suser spass auser apass {ini}", "Port-number ('abc') must be numeric")]
        [InlineData("", "", "suser spass auser apass none.ini", "Ini file none.ini does not exist")]
        [InlineData("", "", "suser spass auser apass", "Incorect number or no parameters supplied")]
        public void RefusesBadSettingsAndArguments(string from, string to, string args, string message)
        {
            using (var run = new Upload())
            {
                // An empty from leaves the ini untouched.
                if (from.Length > 0) File.WriteAllText(run.Ini, File.ReadAllText(run.Ini).Replace(from, to));
                // "{ini}" stands for the test ini's path; the last case leaves the ini argument
                // out entirely.
                Assert.Contains(message, run.Exe(Upload.Exe002, "\"" + run.Xml("i.xml", "invoice") + "\" " + args.Replace("{ini}", run.Ini)));
            }
        }

        [Fact]
        public void DebugServiceUploadsWhatIsThereAndWhatArrives()
        {
            using (var run = new Upload())
            {
                run.Xml("watch/first.xml", "invoice");
                using (Process service = run.DebugService())
                {
                    try
                    {
                        // A file already in the watched folder before start must be uploaded.
                        Assert.True(run.Appears(Path.Combine(run.Dir, "processed", "first.xml")));
                        // An unknown nominal makes this later arrival fail, so it must land in
                        // failed.
                        run.Xml("watch/second.xml", "credit", ">7500<", ">7999<");
                        Assert.True(run.Appears(Path.Combine(run.Dir, "failed", "second.xml")));
                        // the service keeps no handle on a file it has uploaded
                        Assert.DoesNotContain("first.xml", run.Start("ls", "-l /proc/" + service.Id + "/fd").StandardOutput.ReadToEnd());
                    }
                    finally { service.Kill(); }
                }
            }
        }

        [Fact]
        public void InstallsStartsAndRemovesTheService()
        {
            using (var run = new Upload())
            {
                string exe = Path.Combine(Run.Bin, Upload.Exe002);
                Assert.Contains("[SC] CreateService SUCCESS", run.Exe(Upload.Exe002, "-install V1Test -u auser -p apass -g suser -r spass -i \"" + run.Ini + "\""));
                // The service is recorded as starting the tool with -start.
                Assert.Contains("BinPath=\"" + exe + "\" -start", File.ReadAllText(Path.Combine(run.Dir, "services.txt")));
                // No stored registry value may hold either password.
                foreach (string values in Directory.GetFiles(Path.Combine(run.Dir, "registry"), "*", SearchOption.AllDirectories))
                    Assert.DoesNotMatch("apass|spass", File.ReadAllText(values));

                string lockFile = Path.Combine(run.Dir, "service.lock");
                // mono-service writes the service's process id to the lock file, which the finally
                // block reads to stop it.
                run.Start("mono-service", "-l:\"" + lockFile + "\" \"" + exe + "\" -start").WaitForExit();
                try
                {
                    run.Xml("watch/dropped.xml", "invoice");
                    Assert.True(run.Appears(Path.Combine(run.Dir, "processed", "dropped.xml")));
                    // The installed service posts the dropped file and writes its archive row.
                    Assert.Contains("0000A2\t1\t1004", run.Archive);
                }
                finally { Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill(); }

                // Removal must drop the record the install made.
                Assert.Contains("[SC] DeleteService SUCCESS", run.Exe(Upload.Exe002, "-remove V1Test"));
                Assert.DoesNotContain("V1Test", File.ReadAllText(Path.Combine(run.Dir, "services.txt")));
            }
        }
    }
}
