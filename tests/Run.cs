using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the built programs as the README starts them, on a fresh copy of the sample data.</summary>
    public class Run : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(Run).Assembly.Location);
        public static readonly string Root = FindRoot();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "v1test-" + Guid.NewGuid().ToString("N"));
        public string Data { get { return Path.Combine(Dir, "data"); } }

        public Run()
        {
            Directory.CreateDirectory(Data);
            foreach (string f in Directory.GetFiles(Path.Combine(Root, "stubs", "data")))
                File.Copy(f, Path.Combine(Data, Path.GetFileName(f)));
        }

        static string FindRoot()
        {
            string d = Bin;
            while (!File.Exists(Path.Combine(d, "V1.sln"))) d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>Runs an exe from the test's bin folder and returns what it printed.</summary>
        public string Exe(string exe, string args)
        {
            var p = new ProcessStartInfo(Path.Combine(Bin, exe), args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir
            };
            p.EnvironmentVariables["SAGE_DATA"] = Data;
            p.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var proc = Process.Start(p))
            {
                string output = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                return output;
            }
        }

        public string Company(int number) { return File.ReadAllText(Path.Combine(Data, "company" + number + ".xml")); }

        public void Dispose() { try { Directory.Delete(Dir, true); } catch (IOException) { } }
    }
}
