/*
 * Registers and deletes the service by running sc.exe once per command and logging what it
 * printed. Install runs "create" and then "description", and the description is set only when the
 * create exited with 0.
 */
using System.Diagnostics;
using V1Sage200InvoiceUpload.Feedback;

namespace ServiceInstaller
{
    /// <summary>Registers and deletes the service with the Windows service controller through sc.exe.</summary>
    public static class ServiceControl
    {
        public static bool Install(string name, string displayName, string binPath, string description)
        {
            // The inner quotes of binPath are escaped with backslashes so that sc receives the
            // quoted executable path inside one quoted binPath value.
            return Sc("create " + Quote(name) + " binPath= " + Quote(binPath.Replace("\"", "\\\"")) + " DisplayName= " + Quote(displayName) + " start= auto")
                && Sc("description " + Quote(name) + " " + Quote(description));
        }

        public static bool Remove(string name)
        {
            return Sc("delete " + Quote(name));
        }

        static string Quote(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>Runs sc with the arguments, logs what it printed; true when it succeeded.</summary>
        static bool Sc(string arguments)
        {
            Process sc = new Process();
            sc.StartInfo.FileName = "sc.exe";
            sc.StartInfo.Arguments = arguments;
            sc.StartInfo.UseShellExecute = false;
            sc.StartInfo.RedirectStandardOutput = true;
            sc.Start();
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // leave sc waiting.
            string output = sc.StandardOutput.ReadToEnd();
            sc.WaitForExit();
            Log.LogMessage("sc " + arguments + ": " + output.Trim());
            return sc.ExitCode == 0;
        }
    }
}
