using System;
using System.IO;
using System.Text;


namespace V1Sage200InvoiceUpload.Feedback
{
    /// <summary>
    /// Writes to the console and to log files. Logging failures are swallowed so that they never
    /// stop an upload.
    /// </summary>
    public static class Log
    {

        

        public static string LogfileName { get; set; }

        /// <summary>
        /// Captured once when the class initializes, so later ini reads do not update this field.
        /// LogMessage reads IniValues.LogFile directly.
        /// </summary>
        public static string LogFile = IniValues.LogFile;
        
        public static void DBug(string msg)
        {
            StreamWriter sw = null;
            // Needs a logs subfolder under the working directory. If it is missing, this throws,
            // because unlike the other methods it has no catch.
            sw = File.AppendText(IniValues.V1Folder + @"\logs\Dbug.log");
            string message = string.Format("{0:G}: {1}.", DateTime.Now, msg);
            sw.WriteLine(message);
            sw.Close();
        }



        /// <summary>
        /// Always echoes to the console. It writes to the file only when a log file is configured
        /// and its directory exists.
        /// </summary>
        public static void LogMessage(string msg)
        {
            Console.WriteLine(msg);
            StreamWriter sw = null;

            if (!string.IsNullOrEmpty(IniValues.LogFile))
                if (IniValues.LogFile.Length > 0)
                {
                    try
                    {

                        if (Directory.Exists(Path.GetDirectoryName(IniValues.LogFile)))
                        {
                            sw = File.AppendText(IniValues.LogFile);
                            
                            string message = string.Format("{0:G}: {1}.", DateTime.Now, msg);
                            sw.WriteLine(message);
                        }
                        else
                            throw new Exception("Log file directory does not exist");
                        

                    }
                    catch
                    {
                        // swallow any error in the logging. Hopefully the logfilename
                        // has been specified incorrectly and a new one will be picked up next time

                        Console.WriteLine("Failed to open the log file (Named " + IniValues.LogFile + ")");
                    }
                    finally
                    {
                        if (sw != null) sw.Close();
                    }

                }
        }

        public static void AddLog(string msg)
        {
            StreamWriter sw = null;

            // Throws a NullReferenceException if LogfileName was never set. That name is assigned
            // only on the command-line upload path.
            if (LogfileName.Length > 0)
            {
                try
                {
                    // initial trial shows that if the directory for the logfile does not exist, then the app will just hang at File.CreateText() or OpenText()
                    // sometimes it can even crash the nt event log service.

                    if (Directory.Exists(Path.GetDirectoryName(LogfileName)))
                    {
                        sw = File.AppendText(LogfileName);
                        string message = string.Format("{0:G}: {1}.", DateTime.Now, msg);
                        sw.WriteLine(message);
                    }
                    else
                        throw new Exception("Log file directory does not exist");

                }
                catch
                {
                    // swallow any error in the logging. Hopefully the logfilename
                    // has been specified incorrectly and a new one will be picked up next time

                    Console.WriteLine("Failed to open the log file (Named " + LogfileName + ")");
                }
                finally
                {
                    if (sw != null) sw.Close();
                }

            }
        }

        //--------------------------------------------//
        public static string ExceptionToString(Exception e, string Level)
        {
            StringBuilder sb = new StringBuilder();
            // Starts with an empty indent so that the top-level exception gets no "Inner " prefix.
            CreateExceptionString(sb, e, string.Empty, Level);
            return sb.ToString();
        }


        //-------------------------------------------//
        private static void CreateExceptionString(StringBuilder sb, Exception e, string indent, string Level)
        {
            if (indent == null)
            {
                indent = string.Empty;
            }
            else if (indent.Length > 0)
            {
                sb.AppendFormat("{0}Inner ", indent);
            }

            // A missing or empty level defaults to "9", which is full detail including inner
            // exceptions. A non-numeric or out-of-range value makes Convert.ToInt16 throw.
            if (Level == null)
            {
                Level = "9";
            }
            if (Level == "")
            {
                Level = "9";
            }
            int level = Convert.ToInt16(Level);

            // Level 0 or below shows only the message. Above 0 the type is shown before the
            // message, and level 2 adds the source, 3 the stack trace, and 4 or more recurses into
            // inner exceptions.
            if (level > 0)
                sb.AppendFormat("Exception Found:\n{0}Type: {1}\n{0}Message: {2}", indent, e.GetType().FullName, e.Message);
            else
                sb.AppendFormat("\n{0}Message: {1}", indent, e.Message);

            if (level > 1)
                sb.AppendFormat("\n{0}Source: {1}", indent, e.Source);

            if (level > 2)
                sb.AppendFormat("\n{0}Stacktrace: {1}", indent, e.StackTrace);

            if (level > 3)
            {
                if (e.InnerException != null)
                {

                    sb.Append("\n");
                    // Each level of inner exception is indented by two more spaces and prefixed
                    // with "Inner ".
                    CreateExceptionString(sb, e.InnerException, indent + "  ", Level);
                }
            }
        }

    }
}
