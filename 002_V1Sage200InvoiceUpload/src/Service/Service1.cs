using System.IO;
using System.ServiceProcess;
using V1Sage200InvoiceUpload.Feedback;
using V1Sage200InvoiceUpload.Upload;

namespace V1Sage200InvoiceUpload
{
    /// <summary>
    /// The upload service: uploads every XML file in IniValues.WatchPath, those already there and
    /// each that arrives, one at a time; ProcessXML files each into Processed or Failed.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private FileSystemWatcher watcher;
        private readonly object uploading = new object();

        public Service1()
        {
            ServiceName = V1ServiceMgr.ServiceGlobals.ServiceName;
        }

        /// <summary>Started by the service controller: the settings come from the registry and the ini file.</summary>
        protected override void OnStart(string[] args)
        {
            Program.LoadSettings();
            StartWatching();
        }

        /// <summary>Runs the service in-process; the command line has already been parsed into the settings.</summary>
        public void DebugService()
        {
            StartWatching();
        }

        protected override void OnStop()
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            Sage200.Sage200.SageLogout();
        }

        private void StartWatching()
        {
            Log.LogMessage("Watching " + IniValues.WatchPath);
            watcher = new FileSystemWatcher(IniValues.WatchPath, "*.xml");
            watcher.Created += (sender, e) => Upload(e.FullPath);
            watcher.EnableRaisingEvents = true;
            foreach (string file in Directory.GetFiles(IniValues.WatchPath, "*.xml"))
                Upload(file);
        }

        private void Upload(string file)
        {
            lock (uploading)
            {
                // a file seen twice (already there and reported as created) is uploaded once
                if (!File.Exists(file)) return;
                Log.LogfileName = file.Remove(file.LastIndexOf(".")) + ".log";
                ProcessXML.process_file(file, true);
            }
        }
    }
}
