// Stand-in for the document archive's command-line query tool (DbCsQuery), which 002 calls to
// write a posted URN and status against a scanned invoice and 003 calls to ask whether a scan
// exists. There is no archive server: each table is a tab-separated file <TABLE>.tsv, first line
// the column names, in the folder that the environment variable DBARCHIVE_DATA names. Table and
// column names and the compared values match case-insensitively. -s, -o, -u and -p are accepted
// and ignored. Not the archive's code.
//
//   DbCsQuery -d TABLE -f FIELD -v VALUE -a COLUMN -b NEWVALUE   sets COLUMN on every row whose
//                                                                FIELD is VALUE
//   DbCsQuery -d TABLE -f@FILE     prints the rows matching every pair in FILE (blocks of three
//                                  lines: name, "=", value); prints nothing when none match
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DbCsQuery
{
    class Program
    {
        public const string DataFolderVariable = "DBARCHIVE_DATA";

        static int Main(string[] args)
        {
            try
            {
                var options = ReadOptions(args);
                string tableName;
                if (!options.TryGetValue("-d", out tableName) || tableName.Trim().Length == 0)
                    throw new ArgumentException("No table given (-d)");
                var table = Table.Load(tableName.Trim());

                string searchFile;
                if (options.TryGetValue("-f@", out searchFile))
                {
                    var pairs = ReadSearchFile(searchFile);
                    var columns = pairs.Select(p => table.Column(p.Key)).ToList();
                    foreach (var row in table.Rows)
                    {
                        bool all = true;
                        for (int i = 0; i < pairs.Count; i++)
                            if (!Same(row[columns[i]], pairs[i].Value)) all = false;
                        if (all) Console.WriteLine(string.Join("\t", row));
                    }
                    return 0;
                }

                foreach (string flag in new[] { "-f", "-v", "-a", "-b" })
                    if (!options.ContainsKey(flag))
                        throw new ArgumentException("Missing " + flag + " (an update needs -f FIELD -v VALUE -a COLUMN -b NEWVALUE)");
                int field = table.Column(options["-f"]);
                int target = table.ColumnOrAdd(options["-a"]);
                int updated = 0;
                foreach (var row in table.Rows)
                {
                    if (!Same(row[field], options["-v"])) continue;
                    row[target] = Table.Clean(options["-b"]);
                    updated++;
                }
                table.Save();
                Console.WriteLine(updated + " row(s) updated in " + table.Name);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DbCsQuery: " + ex.Message);
                return 1;
            }
        }

        /// <summary>Each flag takes the next argument as its value, except -f@FILE which is one token.</summary>
        static Dictionary<string, string> ReadOptions(string[] args)
        {
            var options = new Dictionary<string, string>();
            string[] flags = { "-s", "-o", "-u", "-p", "-d", "-f", "-v", "-a", "-b" };
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("-f@"))
                {
                    options["-f@"] = arg.Substring(3);
                    continue;
                }
                if (!flags.Contains(arg))
                    throw new ArgumentException("Unknown argument '" + arg + "'");
                if (i + 1 >= args.Length)
                    throw new ArgumentException("No value after " + arg);
                options[arg] = args[++i];
            }
            return options;
        }

        /// <summary>Reads the name, "=", value blocks of a search file; CRLF or LF line ends.</summary>
        static List<KeyValuePair<string, string>> ReadSearchFile(string file)
        {
            if (file.Length == 0 || !File.Exists(file))
                throw new ArgumentException("Search file '" + file + "' not found");
            var lines = File.ReadAllText(file).Replace("\r\n", "\n").Split('\n').ToList();
            while (lines.Count > 0 && lines[lines.Count - 1].Trim().Length == 0)
                lines.RemoveAt(lines.Count - 1);
            if (lines.Count == 0 || lines.Count % 3 != 0)
                throw new ArgumentException("Search file '" + file + "' is not blocks of name, =, value");
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < lines.Count; i += 3)
            {
                if (lines[i + 1].Trim() != "=")
                    throw new ArgumentException("Search file '" + file + "': expected '=' after " + lines[i].Trim());
                pairs.Add(new KeyValuePair<string, string>(lines[i].Trim(), lines[i + 2].Trim()));
            }
            return pairs;
        }

        static bool Same(string stored, string wanted)
        {
            return string.Equals(stored.Trim(), wanted.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>One table file: the column names and the rows, each row as long as the columns.</summary>
    class Table
    {
        public string Name;
        public string FileName;
        public List<string> Columns;
        public List<string[]> Rows = new List<string[]>();

        public static Table Load(string name)
        {
            string folder = Environment.GetEnvironmentVariable(Program.DataFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new InvalidOperationException("The archive data folder (" + Program.DataFolderVariable + "='" + folder + "') does not exist");
            string file = Directory.GetFiles(folder, "*.tsv")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            if (file == null)
                throw new InvalidOperationException("Table '" + name + "' does not exist");

            var lines = File.ReadAllText(file).Replace("\r\n", "\n").Split('\n').Where(l => l.Length > 0).ToList();
            if (lines.Count == 0)
                throw new InvalidOperationException("Table '" + name + "' has no column names");
            var table = new Table { Name = Path.GetFileNameWithoutExtension(file), FileName = file };
            table.Columns = lines[0].Split('\t').ToList();
            foreach (string line in lines.Skip(1))
            {
                var row = line.Split('\t');
                Array.Resize(ref row, Math.Max(row.Length, table.Columns.Count));
                table.Rows.Add(row.Select(c => c ?? "").ToArray());
            }
            return table;
        }

        public int Column(string name)
        {
            int i = Columns.FindIndex(c => string.Equals(c.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new InvalidOperationException("Table '" + Name + "' has no column '" + name + "'");
            return i;
        }

        public int ColumnOrAdd(string name)
        {
            int i = Columns.FindIndex(c => string.Equals(c.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return i;
            Columns.Add(Clean(name.Trim()));
            for (int r = 0; r < Rows.Count; r++)
            {
                var row = Rows[r];
                Array.Resize(ref row, Columns.Count);
                row[Columns.Count - 1] = "";
                Rows[r] = row;
            }
            return Columns.Count - 1;
        }

        /// <summary>A value may not hold the file's separators.</summary>
        public static string Clean(string value)
        {
            return value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        public void Save()
        {
            var text = new StringBuilder();
            text.Append(string.Join("\t", Columns)).Append('\n');
            foreach (var row in Rows)
                text.Append(string.Join("\t", row)).Append('\n');
            File.WriteAllText(FileName, text.ToString());
        }
    }
}
