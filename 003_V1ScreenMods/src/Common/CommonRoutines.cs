/*
 * Reads settings from an ini file under the common program files folder and uses them to drive
 * document-archive lookups from the accounting screens. ButtonOn decides whether a screen button
 * should be enabled. It writes search criteria to a temporary file, runs the configured query
 * program and checks whether the program printed anything. V1ImageDrillDown builds a search
 * address in one of three configured formats and hands it to the shell, and V1BarcodePrint writes
 * a small text file of document, barcode, company and user details. Every setting is read through
 * GetIniValue with GetIniPath, so each call re-reads the ini file and no state is kept between
 * calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;

namespace V1ScreenMods.Common
{
    public static class CommonRoutines
    {
        #region Global variables
        #region Structure for pass parameter to DbWebQuery
        /// <summary>
        /// Carries one search to V1ImageDrillDown. Fld1 and Srch1 are the required main field name
        /// and value, and Fld2 and Srch2 are an optional second pair. ArchTable is the archive
        /// document id, and Co_Code, Co_Name and DocDate are matched only against fields whose
        /// names are set in the ini file.
        /// </summary>
        public class QueryData
        {
            public string Co_Code;
            public string Co_Name;
            public string ArchTable;
            public string DocDate;
            public string Fld1;
            public string Fld2;
            public string Srch1;
            public string Srch2;
        }

        /// <summary>
        /// ButtonOn reads line_Type to decide whether a button applies at all, then uses URN or,
        /// failing that, Reference to build its query; SecondReference and DocDate are not read by
        /// ButtonOn.
        /// </summary>
        public class PITranData
        {
            public string line_Type;
            public string URN;
            public string Reference;
            public string SecondReference;
            public string DocDate;
        }

        #endregion
        #endregion
        #region Ini File access routines
        #region Get value from ini file
        /// <summary>
        /// Win32 ini reader. GetIniValue passes an empty default, so a missing file, section or key
        /// all come back as an empty string rather than an error.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern UInt32 GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           StringBuilder lpReturnedString,
           int nSize,
           string lpFileName);
        #endregion
        #endregion
        #region Common Button Routines

        #region Check stop
        /// <summary>
        /// Returns true when the button of ButtonType should be enabled. It returns true without
        /// querying when SwitchButton is not "Y", when no query program is set, or when the program
        /// file does not exist, and false for any line type other than Invoice or Credit Note.
        /// Otherwise the result rests on whether the query program wrote anything to standard
        /// output: for "DrillDown" output means enabled, and for "Barcode" output means disabled.
        /// </summary>
        public static Boolean ButtonOn(String Co_Code, PITranData SelectedLineData,  String ButtonType)
        {
            //Check if there are any scans for this supplier invoice
            //only return true if there is i.e. check the invoice is processed
            String Debug = CommonRoutines.GetIniValue("General", "DrillDownDebug", CommonRoutines.GetIniPath());
            String QueryPath = CommonRoutines.GetIniValue("DbArchive", "DbCsQuery", CommonRoutines.GetIniPath());
            String V1_PI_DessServer = CommonRoutines.GetIniValue("DbArchive", "ArchServer", CommonRoutines.GetIniPath());
            String V1_PI_DbWebQUser = CommonRoutines.GetIniValue("DbArchive", "DbWebQUser", CommonRoutines.GetIniPath());
            String V1_PI_DbWebQPassword = CommonRoutines.GetIniValue("DbArchive", "DbWebQPassword", CommonRoutines.GetIniPath());
            String V1_PI_DessTable = CommonRoutines.GetIniValue("DbArchive", "Purchase_Invoices_Table", CommonRoutines.GetIniPath());

            String SpecialButton;
            SpecialButton = CommonRoutines.GetIniValue("DbArchive", "SwitchButton", CommonRoutines.GetIniPath());
            // The comparison is case-sensitive, so "y" counts as off. This return also comes
            // before the line type test, so any line, including an operation, gets true while the
            // feature is off.
            if (SpecialButton != "Y" || QueryPath.Length == 0) //must be dbCsQuery and switchbutton set to Y to do this full funcctionality
            {
                    return true;
            }

            if (Debug == "Y")
            {
                DoMessage("DBCSQuery program set to " + QueryPath, true, false);
                DoMessage("SwitchButton = " + CommonRoutines.GetIniValue("DbArchive", "SwitchButton", CommonRoutines.GetIniPath()), true, false);
            }
            //we need URN as a unique field for DbWebQuery to process the image
            //now we need the URN and the supplier code or reference number

            if (SelectedLineData.line_Type == "Invoice" || SelectedLineData.line_Type == "Credit Note")
            {
                // SwitchButton and QueryPath have already passed the check above, so which branch
                // is taken here depends on whether the program file exists.
                if(CommonRoutines.GetIniValue("DbArchive", "SwitchButton", CommonRoutines.GetIniPath()) == "Y" && QueryPath.Length > 0 && File.Exists(QueryPath))
                {
                    //load the ini file for DbCsQuery
                    string tmpfile = System.IO.Path.GetTempFileName();
                    // The criteria file holds each field name, "=", and the value on separate CRLF
                    // lines. For example, company 1 with URN 42 gives
                    // "CO_CODE\r\n=\r\n1\r\nURN\r\n=\r\n42". URN takes precedence; Reference is
                    // sent only when URN is empty, and if both are empty only the company code is
                    // sent.
                    string tmpfilecontents = "CO_CODE\r\n=\r\n" + Co_Code;
                    if (SelectedLineData.URN.Length > 0)
                        tmpfilecontents = tmpfilecontents + "\r\nURN\r\n=\r\n" + SelectedLineData.URN;
                    else
                    {
                        if(SelectedLineData.Reference.Length > 0)
                        {
                            tmpfilecontents = tmpfilecontents + "\r\nREFERENCE\r\n=\r\n" + SelectedLineData.Reference;
                        }
                    }
                     
                    

                    // The file must be written and closed before the program starts, because the
                    // program reads it through the -f@ argument.
                    StreamWriter sw = new StreamWriter(tmpfile);
                    sw.WriteLine(tmpfilecontents);
                    sw.Close();

                    //call DbCsQuery to see if there is an image
                    string Params;
                    // Each value goes through QuoteArgument, so spaces in the server, user,
                    // password, table or temp path keep it a single argument.
                    Params = "-s " + QuoteArgument(V1_PI_DessServer) + " -o 31417 -u " + QuoteArgument(V1_PI_DbWebQUser) + " -p " + QuoteArgument(V1_PI_DbWebQPassword) + " -d " + QuoteArgument(V1_PI_DessTable) + " -f@" + QuoteArgument(tmpfile);

                    Process proc = new Process();
                    proc.StartInfo.FileName = QueryPath;
                    proc.StartInfo.Arguments = Params;
                    // Output redirection requires UseShellExecute to be false; with the shell the
                    // two redirect settings below would make Start throw.
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.WorkingDirectory = System.Environment.GetEnvironmentVariable("temp");
                    //set up to capture output
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.Start();

                    // Standard error is read while standard output is read to the end, so a
                    // program that fills the error pipe first cannot stall here.
                    System.Threading.Tasks.Task<string> errorread = proc.StandardError.ReadToEndAsync();
                    // ReadToEnd returns only when the program closes its output, so this line also
                    // waits for the program to finish writing.
                    string outputstr = proc.StandardOutput.ReadToEnd();
                    string errorstr = errorread.Result;
                    proc.WaitForExit();
                    proc.Close();
                    if (Debug == "Y")
                    {
                        // The logged command line repeats Params with the password replaced by
                        // asterisks.
                        string LogParams = "-s " + QuoteArgument(V1_PI_DessServer) + " -o 31417 -u " + QuoteArgument(V1_PI_DbWebQUser) + " -p ***** -d " + QuoteArgument(V1_PI_DessTable) + " -f@" + QuoteArgument(tmpfile);
                        DoMessage("Params = " + LogParams, true, false);
                        DoMessage("DbCSQuery Output=" + outputstr, true, false);
                        DoMessage("DbCSQuery Error=" + errorstr, true, false);
                    }

                    System.IO.File.Delete(tmpfile);

                    if (ButtonType == "DrillDown")
                    {
                        // Any output at all counts as a match, even whitespace or a message. Only
                        // an exactly empty string means no image was found.
                        if (outputstr == "")
                        {
                            if (Debug == "Y")
                            {
                                DoMessage("ButtonOn False", true, false);
                            }
                            return false;
                        }
                        else
                        {
                            if (Debug == "Y")
                            {
                                DoMessage("ButtonOn True", true, false);
                            }
                            return true;
                        }
                    }
                    else if (ButtonType == "Barcode")
                    {
                        // The barcode rule is the reverse of the drill-down rule: the button is
                        // offered only when the query found nothing.
                        if (outputstr == "")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        DoMessage("Button type unkown " + ButtonType, true, true);
                        return true;
                    }

                }
                else
                {
                    if (Debug == "Y")
                    {
                        DoMessage("DbCsQuery not available", true, false);
                    }
                    return true;
                }
            }
            else
            {
                //for operations etc we don't want a button
                return false;
            }

        }

        /// <summary>
        /// Wraps the value in double quotes and prefixes each embedded quote with a backslash. For
        /// example, ab"c becomes "ab\"c" with the outer quotes added.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
        #endregion

        #endregion

        #region Common Routines
        #region Get Functional Company and code

        /// <summary>
        /// Creates a new application object on each call and returns the active company's number as
        /// text. NominalTransactionEnq reads it once in a field initializer.
        /// </summary>
        public static string FunctionalCoCode()
        {

            Sage.Accounting.Application _Sage = new Sage.Accounting.Application();
            return _Sage.ActiveCompany.Number.ToString();
        }

        public static string FunctionalCompanyName()
        {
            Sage.Accounting.Application _Sage = new Sage.Accounting.Application();
            return _Sage.ActiveCompany.Name;
        }
        #endregion
        #region IniFile route
        /// <summary>
        /// check if ini file exists
        /// </summary>
        /// <returns></returns>
        public static Boolean IniFileexists()
        {
            return System.IO.File.Exists(CommonRoutines.GetIniPath());
        }

        /// <summary>
        /// The path is the CommonProgramFiles environment value followed by a fixed relative file
        /// name. If the variable is unset, the concatenation leaves only the relative part.
        /// </summary>
        public static string GetIniPath()
        {
            return System.Environment.GetEnvironmentVariable("CommonProgramFiles") + @"\ElviRa\Sage200ini.ini";
        }

        
        /// <summary>
        /// The buffer holds 255 characters, so longer values are cut short. Both the path and the
        /// returned value are trimmed, so surrounding spaces in the ini file are ignored.
        /// </summary>
        public static string GetIniValue(String Section, String Key, String iniPath)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, iniPath.Trim());
            return temp.ToString().Trim();

        }
        #endregion
        #region Write Line to Screen or Log
        /// <summary>
        /// Showit displays a blocking message box before anything is logged. Logit makes it read
        /// the LogFile setting, and nothing is written when that setting is empty.
        /// </summary>
        public static void DoMessage(String msg, Boolean Logit, Boolean Showit)
        {
            if (Showit)
            {
                MessageBox.Show(msg);
            }
            string LogFile = "";
            if (Logit)
            {
                LogFile = CommonRoutines.GetIniValue("General", "LogFile", CommonRoutines.GetIniPath());
            }
            if (LogFile.Length > 0)
            {
                try
                {
                    StreamWriter logFile = null;
                    // Open log file for append
                    logFile = File.AppendText(LogFile);
                    // Each line is the current time in the current culture's general date/time
                    // format, a colon, the message, and a closing period.
                    string strLogText = string.Format("{0:G}: {1}.", DateTime.Now, msg);

                    // Write to the log file
                    logFile.WriteLine(strLogText);

                    // Close log file
                    logFile.Close();
                }
                catch (Exception ex)
                {
                    // A logging failure is reported in a message box and not rethrown, so the
                    // calling button or drill-down carries on.
                    MessageBox.Show("Failed to write to the logfile: " + LogFile + ex.Message);
                }
            }
        }
        #endregion
        #endregion
        #region Image Drill down to File
        /// <summary>
        /// Needs Fld1 and Srch1 both non-empty; otherwise it shows "Search value is empty" and
        /// opens nothing. UseURL chooses the address format case-insensitively. "dbwebqurl" and
        /// "drilldownerp" build a query string on the DbWebQURL or DrillDownErp base, and any other
        /// value builds a path on the RetrieveERP base. The finished address is passed to
        /// Process.Start, which hands it to the shell's default handler.
        /// </summary>
        public static void V1ImageDrillDown(QueryData QueryData)
        {
            int count = 0;
            String Ret;

            string trace="";

            string Debug = CommonRoutines.GetIniValue("General", "DrillDownDebug", CommonRoutines.GetIniPath());
            string UseURL = CommonRoutines.GetIniValue("DbArchive", "UseURL", CommonRoutines.GetIniPath());


            //check if we have all the data we need
            if (string.IsNullOrEmpty(QueryData.Fld1) || string.IsNullOrEmpty(QueryData.Srch1)) //we don't have the field name or the search value
                    CommonRoutines.DoMessage("Search value is empty", true, true); 

            // The message above does not return, so this guard is what stops a null or empty
            // search from opening anything.
            if (QueryData.Fld1 != null && QueryData.Srch1 != null)
                if (QueryData.Fld1.Length > 0 && QueryData.Srch1.Length > 0)
                {

                    // Values in the address are URL-encoded, so an ampersand, hash or space stays
                    // part of its value.
                    String DbWebQUser = WebUtility.UrlEncode(CommonRoutines.GetIniValue("DbArchive", "DbWebQUser", CommonRoutines.GetIniPath()));
                    String DbWebQPassword = WebUtility.UrlEncode(CommonRoutines.GetIniValue("DbArchive", "DbWebQPassword", CommonRoutines.GetIniPath()));
                    //use the field index from the ini file
                    string Co_Code_Index = CommonRoutines.GetIniValue("DbArchive", "CompanyCode", CommonRoutines.GetIniPath());
                    string Co_Name_Index = CommonRoutines.GetIniValue("DbArchive", "CompanyName", CommonRoutines.GetIniPath());
                    String DbDocDate = CommonRoutines.GetIniValue("DbArchive", "DocDate", CommonRoutines.GetIniPath());
                    if (UseURL.ToLower() == "dbwebqurl")
                    {

                        Ret = CommonRoutines.GetIniValue("DbArchive", "DbWebQURL", CommonRoutines.GetIniPath());
                        // Criterion 0 is the main field. Later criteria are numbered from 1 in the
                        // order company code, company name, date and second field, each only when
                        // present. For example, with CompanyCode and DocDate set and CompanyName
                        // blank, S1 is the company code and S2 the date. Field names and ArchTable
                        // are appended without encoding.
                        Ret = Ret + "?DbQCMD=LOGIN&DbQUser=" + DbWebQUser+"&DbQPass="+DbWebQPassword+"&DbQCMDNext=SEARCH&DOCID="+QueryData.ArchTable+ "&S0F=" + QueryData.Fld1 + "&S0O=EQ&S0V=" + WebUtility.UrlEncode(QueryData.Srch1);
                        //insert other elements
                        if (!string.IsNullOrEmpty(Co_Code_Index))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + Co_Code_Index + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Co_Code);
                        }

                        if (!string.IsNullOrEmpty(Co_Name_Index))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + Co_Name_Index + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Co_Name);
                        }

                        if (!string.IsNullOrEmpty(DbDocDate))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + DbDocDate + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.DocDate);
                        }
                        // Fld2 and Srch2 only need to be non-null; empty strings still add a
                        // criterion with an empty value.
                        if (QueryData.Fld2 != null && QueryData.Srch2 != null)
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + QueryData.Fld2 + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Srch2);
                        }
                    }
                    else if (UseURL.ToLower() == "drilldownerp")
                    {
                        Ret = CommonRoutines.GetIniValue("DbArchive", "DrillDownErp", CommonRoutines.GetIniPath());
                        // Same query-string layout and numbering as the DbWebQURL branch,
                        // differing only in the base address read from the ini file.
                        Ret = Ret + "?DbQCMD=LOGIN&DbQUser=" + DbWebQUser+"&DbQPass="+DbWebQPassword+"&DbQCMDNext=SEARCH&DOCID=" + QueryData.ArchTable + "&S0F=" + QueryData.Fld1 + "&S0O=EQ&S0V=" + WebUtility.UrlEncode(QueryData.Srch1);
                        //insert other elements
                        if (!string.IsNullOrEmpty(Co_Code_Index))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + Co_Code_Index + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Co_Code);
                        }

                        if (!string.IsNullOrEmpty(Co_Name_Index))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + Co_Name_Index + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Co_Name);
                        }

                        if (!string.IsNullOrEmpty(DbDocDate))
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + DbDocDate + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.DocDate);
                        }
                        if (QueryData.Fld2 != null && QueryData.Srch2 != null)
                        {
                            count = count + 1;
                            Ret = Ret + "&S" + count.ToString() + "F=" + QueryData.Fld2 + "&S" + count.ToString() + "O=EQ&S" + count.ToString() + "V=" + WebUtility.UrlEncode(QueryData.Srch2);
                        }
                    }
                    else
                    {
                        // The path form is base/AS/table/ followed by segments of a field name, a
                        // percent-encoded "||~~||equals||~~||" separator and the escaped value.
                        // For example, CompanyCode CC, company 1, Fld1 URN and Srch1 42 give
                        // base/AS/table/CC…1/URN…42. Company name, date and the second field are
                        // not used in this form.
                        Ret = CommonRoutines.GetIniValue("DbArchive", "RetrieveERP", CommonRoutines.GetIniPath());
                        //now add the parameters
                        Ret = Ret + "/AS/" + QueryData.ArchTable+"/";

                        //use the field index from the ini file
                        if (!string.IsNullOrEmpty(Co_Code_Index))
                        {
                           Ret = Ret + Co_Code_Index + "%7C%7C~~%7C%7Cequals%7C%7C~~%7C%7C";
                        }

                        if (!string.IsNullOrEmpty(Co_Code_Index) && QueryData.Co_Code != null)
                        {
                            Ret = Ret + Uri.EscapeDataString(QueryData.Co_Code) + "/";
                        }

                        if (QueryData.Fld1 != "" && QueryData.Srch1 != null)
                        {
                            Ret = Ret + QueryData.Fld1 + "%7C%7C~~%7C%7Cequals%7C%7C~~%7C%7C" + Uri.EscapeDataString(QueryData.Srch1);
                        }
                    }
                    // With debug on, the messages are both logged and shown, so the user confirms
                    // each one before the address opens. The logged address has the encoded
                    // password replaced with asterisks.
                    if (Debug == "Y")
                    {
                        trace = "Searching archive Co_Code " + QueryData.Co_Code + ", Co_Name =  " + QueryData.Co_Name + " " + QueryData.Fld1 + "=" + QueryData.Srch1 + " and date is " + QueryData.DocDate;
                        if (QueryData.Fld2 != null)
                        {
                            trace = trace + " and " + QueryData.Fld2 + " = " + QueryData.Srch2;
                        }
                        CommonRoutines.DoMessage(trace, true, true);
                        CommonRoutines.DoMessage(Ret.Replace("DbQPass=" + DbWebQPassword, "DbQPass=*****"), true, true);
                    }
                    System.Diagnostics.Process.Start(Ret);
                }
        }

        /// <summary>
        /// Writes BarcodeFileLocation\DocName\Barcode.txt with five lines: document name, barcode,
        /// company number, company database and active user name. The DocName folder must already
        /// exist, and an existing file of the same name is overwritten. Any failure, such as a
        /// missing folder, is shown and logged instead of thrown.
        /// </summary>
        public static void V1BarcodePrint(String DocName, String Barcode)
        {
            Sage.Accounting.Application _Sage = new Sage.Accounting.Application();
            String MyFile = CommonRoutines.GetIniValue("Barcodes", "BarcodeFileLocation", CommonRoutines.GetIniPath()) + "\\" + DocName + "\\" + Barcode + ".txt";
            try
            {
                StreamWriter MyF = new StreamWriter(MyFile);
                MyF.WriteLine(DocName);
                MyF.WriteLine(Barcode);
                MyF.WriteLine(CommonRoutines.FunctionalCoCode());
                MyF.WriteLine(_Sage.ActiveCompany.Database);
                MyF.WriteLine(Sage.Accounting.Application.ActiveUserName);
                MyF.Close();
                // The debug setting is read only after the file has been written, so the
                // confirmation appears only for a successful write.
                String Debug = CommonRoutines.GetIniValue("Barcodes", "Barcode_File_Debug", CommonRoutines.GetIniPath());
                if (Debug == "Y")
                {
                    DoMessage("Barcode file " + MyFile + " created", true, true);
                }

            }
            catch (Exception ex)
            {
                DoMessage(ex.Message, true, true);
                DoMessage("Failed to create " + MyFile, true, true);
            }
        }
        #endregion
    }
}
