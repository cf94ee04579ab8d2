// Stand-in for the Windows service controller command (sc), for 002's service installer: create,
// description, delete and query. It only keeps the registrations, in the file that the environment
// variable SC_REGISTRY names (default services.txt beside sc.exe), one block per service:
//
//   [V1Sage200Upload]
//   DisplayName=JALVERIA Sage 200 Upload Service
//   BinPath="/opt/v1/V1Sage200InvoiceUpload.exe" -start
//   Start=auto
//   Description=Uploads purchase invoices to Sage 200
//
// Nothing is started (mono-service starts a service on this machine), so query always reports
// STOPPED. Answers and exit codes are those of sc on Windows; service names and option keys match
// case-insensitively; an option is "key=" followed by its value as the next argument. Not Windows code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ScStandIn
{
    class Service
    {
        public string Name;
        public string DisplayName = "";
        public string BinPath = "";
        public string Start = "demand";
        public string Description = "";
    }

    class Program
    {
        const int ServiceExists = 1073;
        const int ServiceDoesNotExist = 1060;
        const int InvalidParameter = 87;

        static readonly string[] StartTypes = { "boot", "system", "auto", "demand", "disabled", "delayed-auto" };

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: sc create|description|delete|query NAME [options]");
                Console.WriteLine("  sc create NAME binPath= PATH [DisplayName= NAME] [start= auto|demand|disabled|...]");
                Console.WriteLine("  sc description NAME TEXT");
                return InvalidParameter;
            }
            string command = args[0].ToLowerInvariant();
            string name = args[1];
            var services = Load();
            var service = services.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

            switch (command)
            {
                case "create":
                    if (service != null)
                        return Fail("CreateService", ServiceExists, "The specified service already exists.");
                    service = new Service { Name = name, DisplayName = name };
                    for (int i = 2; i < args.Length; i += 2)
                    {
                        string key = args[i].ToLowerInvariant();
                        string value = i + 1 < args.Length ? args[i + 1] : null;
                        if (value == null || !key.EndsWith("="))
                            return Fail("CreateService", InvalidParameter, "The parameter is incorrect.");
                        // Only binPath=, DisplayName= and start= are taken here; any other option
                        // that sc on Windows accepts, such as type= or obj=, fails here with 87.
                        if (key == "binpath=") service.BinPath = value;
                        else if (key == "displayname=") service.DisplayName = value;
                        else if (key == "start=" && StartTypes.Contains(value.ToLowerInvariant())) service.Start = value.ToLowerInvariant();
                        else return Fail("CreateService", InvalidParameter, "The parameter is incorrect.");
                    }
                    if (service.BinPath.Length == 0)
                        return Fail("CreateService", InvalidParameter, "The parameter is incorrect.");
                    services.Add(service);
                    Save(services);
                    Console.WriteLine("[SC] CreateService SUCCESS");
                    return 0;

                case "description":
                    if (service == null)
                        return Fail("OpenService", ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    service.Description = args.Length > 2 ? args[2] : "";
                    Save(services);
                    Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
                    return 0;

                case "delete":
                    if (service == null)
                        return Fail("OpenService", ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    services.Remove(service);
                    Save(services);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;

                case "query":
                    if (service == null)
                        return Fail("EnumQueryServicesStatus:OpenService", ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    Console.WriteLine();
                    Console.WriteLine("SERVICE_NAME: " + service.Name);
                    Console.WriteLine("        TYPE               : 10  WIN32_OWN_PROCESS");
                    Console.WriteLine("        STATE              : 1  STOPPED");
                    Console.WriteLine("        WIN32_EXIT_CODE    : 1077  (0x435)");
                    Console.WriteLine("        SERVICE_EXIT_CODE  : 0  (0x0)");
                    Console.WriteLine("        CHECKPOINT         : 0x0");
                    Console.WriteLine("        WAIT_HINT          : 0x0");
                    return 0;

                default:
                    Console.WriteLine("[SC] Unknown command '" + args[0] + "'");
                    return InvalidParameter;
            }
        }

        static int Fail(string operation, int code, string message)
        {
            Console.WriteLine("[SC] " + operation + " FAILED " + code + ":");
            Console.WriteLine();
            Console.WriteLine(message);
            Console.WriteLine();
            return code;
        }

        static string RegistryFile()
        {
            string file = Environment.GetEnvironmentVariable("SC_REGISTRY");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt");
            return file;
        }

        static List<Service> Load()
        {
            var services = new List<Service>();
            string file = RegistryFile();
            if (!File.Exists(file)) return services;
            Service current = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Service { Name = line.Substring(1, line.Length - 2) };
                    services.Add(current);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq < 0) continue;
                string value = line.Substring(eq + 1);
                switch (line.Substring(0, eq).ToLowerInvariant())
                {
                    case "displayname": current.DisplayName = value; break;
                    case "binpath": current.BinPath = value; break;
                    case "start": current.Start = value; break;
                    case "description": current.Description = value; break;
                }
            }
            return services;
        }

        static void Save(List<Service> services)
        {
            var text = new StringBuilder();
            foreach (var s in services)
            {
                text.AppendLine("[" + s.Name + "]");
                text.AppendLine("DisplayName=" + OneLine(s.DisplayName));
                text.AppendLine("BinPath=" + OneLine(s.BinPath));
                text.AppendLine("Start=" + s.Start);
                text.AppendLine("Description=" + OneLine(s.Description));
                text.AppendLine();
            }
            File.WriteAllText(RegistryFile(), text.ToString());
        }

        static string OneLine(string value)
        {
            return value.Replace("\r", " ").Replace("\n", " ");
        }
    }
}
