/*
 * Gives each test its own temp folder holding a copy of the repository's stubs/data files. It
 * starts the built programs under mono with SAGE_DATA pointing at that copy, and deletes the
 * folder on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the built programs as the README starts them, on a fresh copy of the sample data.</summary>
    public class Run : IDisposable
    {
        /// <summary>
        /// The trailing separator is trimmed so that the first GetDirectoryName in FindRoot yields
        /// the parent folder; with the separator left on, the same folder would come back.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A new GUID for each instance keeps tests that run at the same time away from each
        /// other's data.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "v1test-" + Guid.NewGuid().ToString("N"));
        public string Data { get { return Path.Combine(Dir, "data"); } }
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        public Run()
        {
            Directory.CreateDirectory(Data);
            foreach (string f in Directory.GetFiles(Path.Combine(Root, "stubs", "data")))
                File.Copy(f, Path.Combine(Data, Path.GetFileName(f)));
        }

        static string FindRoot()
        {
            // Walks up until a folder holds V1.sln. If no folder does, GetDirectoryName reaches
            // null and Path.Combine throws.
            string d = Bin;
            while (!File.Exists(Path.Combine(d, "V1.sln"))) d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>Runs an exe from the test's bin folder and returns what it printed.</summary>
        public string Exe(string exe, string args)
        {
            using (var proc = Start("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args))
            {
                // Standard output comes first and standard error after it, not interleaved.
                string output = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                return output;
            }
        }

        /// <summary>Starts a program with the README's environment (and Env) without waiting for it.</summary>
        public Process Start(string file, string args)
        {
            var p = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir
            };
            p.EnvironmentVariables["SAGE_DATA"] = Data;
            p.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Env is applied last, so it can override SAGE_DATA or MONO_IOMAP.
            foreach (var e in Env) p.EnvironmentVariables[e.Key] = e.Value;
            return Process.Start(p);
        }

        public string Company(int number) { return File.ReadAllText(Path.Combine(Data, "company" + number + ".xml")); }

        /// <summary>
        /// An IOException, for example from a file a program still holds open, leaves the folder
        /// behind.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }
    }
}
