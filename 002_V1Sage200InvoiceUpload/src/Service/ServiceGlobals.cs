using System;
using System.Reflection;

namespace V1ServiceMgr
{
    /// <summary>
    /// Names of the service and the service action chosen on the command line: -install [name],
    /// -remove [name], -debug, or -start (the command line the service is registered with).
    /// </summary>
    public static class ServiceGlobals
    {
        public enum Actions { Install, Remove, Debug, Start }

        public static string AppName;
        public static string ServiceName;
        public static string DisplayName;
        public static string Description;
        public static Actions ServiceAction;

        /// <summary>
        /// Sets ServiceAction from the first argument, takes the service name that may follow
        /// -install or -remove, and returns the index of the first argument it did not consume.
        /// </summary>
        public static int ParseCommandLine(string[] argv)
        {
            int arg = 0;
            switch (argv[arg++])
            {
                case "-install":
                    ServiceAction = Actions.Install;
                    break;
                case "-remove":
                    ServiceAction = Actions.Remove;
                    break;
                case "-debug":
                    ServiceAction = Actions.Debug;
                    break;
                case "-start":
                    ServiceAction = Actions.Start;
                    break;
                default:
                    throw new Exception("Unknown service action " + argv[0]);
            }
            if ((ServiceAction == Actions.Install || ServiceAction == Actions.Remove) && arg < argv.Length && !argv[arg].StartsWith("-"))
                ServiceName = argv[arg++];
            return arg;
        }

        /// <summary>Registers this program as the service (null: ServiceName); 1 on success.</summary>
        public static int InstallService(string serviceName)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            return ServiceInstaller.ServiceControl.Install(serviceName ?? ServiceName, DisplayName, "\"" + exe + "\" -start", Description) ? 1 : 0;
        }

        /// <summary>Deletes the service (null: ServiceName); 1 on success.</summary>
        public static int RemoveService(string serviceName)
        {
            return ServiceInstaller.ServiceControl.Remove(serviceName ?? ServiceName) ? 1 : 0;
        }
    }
}
