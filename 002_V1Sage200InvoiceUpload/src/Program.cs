/*
 * Runs the invoice upload program in one of three ways, picked from the command line. No arguments
 * print usage. A leading -debug, -install, -remove or -start flag hands off to the service
 * manager. Anything else is a six-argument batch run that either uploads one XML file or, when the
 * first argument is a whole number, posts that many test purchase orders. Params.iniFile must be
 * set before Read_IniFile fills IniValues through the Win32 profile API, and Check_IniFile must
 * follow to validate them. A Sage connection is stored in SageApp.Sage200App before any order is
 * created or file processed.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using Sage.Accounting;
using Sage.Accounting.PurchaseLedger;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using V1Sage200InvoiceUpload.Sage200;
using V1Sage200InvoiceUpload.Upload;
using V1Sage200InvoiceUpload.Feedback;
using System.Diagnostics;
using ServiceInstaller;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.Stock.Views;
using Sage.Accounting.Stock;
using Sage.Accounting.POP;
using Sage.ObjectStore;

namespace V1Sage200InvoiceUpload
{
    /// <summary>
    /// Keeps no instance state; every setting it gathers lands in the static Params, IniValues and
    /// SageApp members, so the order in which its methods run matters.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// True for every service flag, including -remove, and false for batch runs; Check_IniFile
        /// reads it to decide whether the watch, processed and failed folders must exist.
        /// </summary>
        static bool runningAsService = false;


        /// <summary>
        /// Win32 ini reader: copies the value of key in section of filePath into retVal, at most
        /// size characters including the terminator, and copies def when the key is missing.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        

        /// <summary>
        /// The main entry point for the service.
        /// </summary>
        static void Main(string[] argv)
        {
            // Service identity is set before any branch, so usage, parsing and every service
            // action see the same names.
            V1ServiceMgr.ServiceGlobals.AppName = "V1Sage200Upload";
            V1ServiceMgr.ServiceGlobals.ServiceName = "V1Sage200Upload";
            V1ServiceMgr.ServiceGlobals.DisplayName = "JALVERIA Sage 200 Upload Service";
            V1ServiceMgr.ServiceGlobals.Description = "Uploads purchase invoices to Sage 200";

            // An empty argument array prints usage and returns without touching the ini file or
            // the registry.
            if (argv.Count() == 0)
            {
                Usage();
            }
            else if (argv[0] == "-debug" || argv[0] == "-install" || argv[0] == "-remove" || argv[0] == "-start")
            {
                // Set before parsing because ParseAppSpecificArguments runs Check_IniFile, which
                // must apply the service-only folder checks.
                runningAsService = true;
                try
                {
                    // The returned value is the index of the first argument the service manager
                    // did not consume; ParseAppSpecificArguments reads the -u, -p, -g, -r and -i
                    // flags from there.
                    int pnextarg = V1ServiceMgr.ServiceGlobals.ParseCommandLine(argv);
                                        
                    switch (V1ServiceMgr.ServiceGlobals.ServiceAction)
                    {
                        case V1ServiceMgr.ServiceGlobals.Actions.Install:
                            // Arguments and the ini file are validated before installing, so a bad
                            // configuration stops the install and nothing is written to the
                            // registry.
                            if (!ParseAppSpecificArguments(pnextarg, argv))
                                throw new Exception("Argument problem");
                            // Only a result of 1 counts as success; any other value throws before
                            // settings are saved.
                            if (V1ServiceMgr.ServiceGlobals.InstallService(null) != 1)
                                throw new Exception("Problem installing service");
                            // The credentials and ini path are written to HKLM so LoadSettings can
                            // recover them later without command line arguments.
                            SaveSettings(IniValues.LogFile, IniValues.V1Folder, Params.SageUser,
                                Params.SagePassword, IniValues.DbCsQuery, IniValues.ArchServer,
                                IniValues.ArchReadPort, Params.ArchUser, Params.ArchPass,
                                Params.iniFile, IniValues.WatchPath, IniValues.QueryFlag, IniValues.LogLevel);
                            break;
                        case V1ServiceMgr.ServiceGlobals.Actions.Remove:
                            // Removal needs no flags or ini file, so none are parsed.
                            if (V1ServiceMgr.ServiceGlobals.RemoveService(null) != 1)
                                throw new Exception("Problem removing service");
                            break;
                        case V1ServiceMgr.ServiceGlobals.Actions.Debug:
                            // Debug follows the same parse, validate and save steps as install,
                            // then runs the service inside this console process.
                            if (!ParseAppSpecificArguments(pnextarg, argv))
                                throw new Exception("Argument problem");
                            SaveSettings(IniValues.LogFile, IniValues.V1Folder,
                                Params.SageUser, Params.SagePassword, IniValues.DbCsQuery,
                                IniValues.ArchServer, IniValues.ArchReadPort, Params.ArchUser,
                                Params.ArchPass, Params.iniFile, IniValues.WatchPath,
                                IniValues.QueryFlag, IniValues.LogLevel);
                            Service1 MyService = new Service1();
                            MyService.DebugService(); // Execute procedure to debug the service
                            // Blocks the main thread forever so the process stays up; the break
                            // after it is never reached and the process ends only when killed.
                            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                            break;
                        case V1ServiceMgr.ServiceGlobals.Actions.Start:
                            // No app flags are read here. ServiceBase.Run hands the process to the
                            // service control manager and blocks until the service stops.
                            // Log.LogMessage writes to the console, and to IniValues.LogFile only
                            // when that holds a path whose directory exists.
                            Log.LogMessage("About to create service");
                            ServiceBase.Run(new Service1());
                            break;
                        default:
                            throw new Exception("Internal: ServiceGlobals.Action is invalid");
                    }
                }
                catch (Exception e)
                {
                    // Every failure in a service action ends here. If LogLevel is null or empty,
                    // ExceptionToString falls back to level 9, giving type, source, stack trace
                    // and inner exceptions.
                    Log.LogMessage("Main " + Log.ExceptionToString(e, IniValues.LogLevel));
                }
            }
            else
            {
                // Alternative Upload mode  "Filename" SageUser SagePassword ArchUser ArchPassword IniFile
                // if filename is a number then just create that many new Sage Orders....

                runningAsService = false;
                // Fewer than six arguments print usage; any beyond the sixth are ignored.
                if (argv.Count() < 6)
                {
                    Usage();
                }
                else
                {
                    int counter = 0;
                    // A first argument that parses as an Int32 selects test-order mode: 3 posts
                    // three orders, while 0 or a negative value connects and disconnects without
                    // posting any. An upload file literally named 12 would also be taken as a
                    // count.
                    bool IsNumberOfOrders = Int32.TryParse(argv[0], out counter);
                    if (IsNumberOfOrders)
                    {
                        // set up the variables
                        Params.iniFile = argv[5];
                        // Batch arguments are positional: 1 Sage user, 2 Sage password, 3 archive
                        // user, 4 archive password, 5 ini file.
                        Params.ArchUser = argv[3];
                        Params.ArchPass = argv[4];
                        Params.SageUser = argv[1];
                        Params.SagePassword = argv[2];

                        if (File.Exists(Params.iniFile))
                        {
                            try
                            {
                                // runningAsService is false here, so Check_IniFile skips the
                                // folder checks. It still demands the archive settings, the log
                                // file, a numeric LogLevel and a numeric write port.
                                Read_IniFile();
                                Check_IniFile();
                                Console.WriteLine("connecting");

                                SageApp.Sage200App = Sage200.Sage200.SageConnect(Params.SageUser, Params.SagePassword);

                                // A null connection is turned into an exception so nothing runs
                                // against Sage without one.
                                if (SageApp.Sage200App == null)
                                {
                                    throw new ApplicationException("Did not connect to the Sage app");
                                }

                                for (int i = 0; i<counter; i++)
                                {
                                    // Each call reconnects to company 1 and posts one order. An
                                    // exception stops the remaining orders and also skips
                                    // Disconnect, since both sit in the same try block.
                                    CreatePurchaseOrder();
                                }
                                
                                Console.WriteLine("Disconnecting");
                                SageApp.Sage200App.Disconnect();

                            } // try
                            catch (Exception e)
                            {
                                Log.LogMessage("Main " + Log.ExceptionToString(e, IniValues.LogLevel));
                            }
                        }
                        else
                        {
                            // A missing ini file is reported on the console only; nothing reaches
                            // a log file.
                            Console.WriteLine("Ini file " + Params.iniFile + " does not exist");
                        }
                    }
                    else
                    {
                        // do a normal upload
                        string uploadfile = argv[0];

                        // Setting the Log FILENAME to have upload file name first Part + ".log"
                        Log.LogfileName = Path.ChangeExtension(uploadfile, ".log");
                        // The log name is derived before the existence check, so it is set even
                        // when the file is missing. A name with no extension gets ".log" added.
                        if (!File.Exists(uploadfile))
                        {
                            // Only the console hears of a missing upload file, although
                            // Log.LogfileName has already been set.
                            Console.WriteLine("Upload file does not exist");
                        }
                        else
                        {
                            // set up the variables
                            Params.iniFile = argv[5];
                            Params.ArchUser = argv[3];
                            Params.ArchPass = argv[4];
                            Params.SageUser = argv[1];
                            Params.SagePassword = argv[2];

                            if (File.Exists(Params.iniFile))
                            {
                                try
                                {
                                    Read_IniFile();
                                    Check_IniFile();
                                    Console.WriteLine("connecting");

                                    SageApp.Sage200App = Sage200.Sage200.SageConnect(Params.SageUser, Params.SagePassword);

                                    if (SageApp.Sage200App == null)
                                    {
                                        throw new ApplicationException("Did not connect to the Sage app");
                                    }

                                    // The file is processed only once the ini file has been
                                    // validated and a Sage connection exists.
                                    ProcessXML.process_file(uploadfile, false);

                                    Console.WriteLine("Disconnecting");
                                    SageApp.Sage200App.Disconnect();
                                } // try
                                catch (Exception e)
                                {
                                    Log.LogMessage("Main " + Log.ExceptionToString(e, IniValues.LogLevel));
                                }
                            }
                            else
                            {
                                Console.WriteLine("Ini file " + Params.iniFile + " does not exist");
                            }
                        }
                    }
                }
            }
        }

        //--------------------------------------//
        private static void CreatePurchaseOrder()
        {

            // Creates and posts one test purchase order from fixed values. The header is saved
            // first, then at most one standard item line is added, then the order is confirmed and
            // posted. SageApp.Sage200App must already be connected.
            ActiveLock activeLock = null;
            Supplier psup = null;

            // Runs on every call, so posting N orders reconnects to company 1 N times.
            Sage200.Sage200.GetApplication();
            Sage200.Sage200.CompanyConnect(SageApp.Sage200App, 1);
            // Setup a new POPOrder
                       
            POPOrder popOrd = new POPOrder();

            // Get a reference to the settings ledger to see what we need to do for this transaction
            POPLedger ledger = POPLedger.CreateNew();

            // The supplier is fetched by its account reference, and the whole order is built for
            // that supplier.
            psup = SupplierFactory.Factory.Fetch("CHR001");

            popOrd.DocumentDate = Sage.Common.Clock.Today;
            // Requested delivery is the document date plus 14 days; for example, day 1 gives day
            // 15.
            popOrd.RequestedDeliveryDate = popOrd.DocumentDate.AddDays(14);

            popOrd.Supplier = psup;
            // The supplier document number comes from the clock to the second: CHR/ followed by 14
            // digits. Two orders built in the same second share it.
            popOrd.SupplierDocumentNo = "CHR/" + System.DateTime.Now.ToString("ddMMyyyyHHmmss");
            // The document number is reset before the first Update so the saved header gets a
            // freshly allocated number.
            popOrd.ResetDocumentNo();

            // The header is saved before any line is added, and the lock below is taken on the
            // saved order.
            popOrd.Update();

            activeLock = Application.Lock(popOrd as PersistentObject);

            // Get the stock item to be used
            StockItems stockItems = new StockItems();
            // The item is looked up by code. If that gives null, no line is added and the order is
            // still confirmed and posted.
            StockItem stockItem = stockItems["ABBuiltIn/15/0/2"];

            // Add details of the item being ordered

            if (stockItem != null)
            {
                WarehouseStockItemViews warehouseStockItemViews = new WarehouseStockItemViews();
                // Candidate stock rows are limited to this item in the one named warehouse; Find
                // then runs the query.
                warehouseStockItemViews.Query.Filters.Add(new Filter("Item", stockItem.Item));
                warehouseStockItemViews.Query.Filters.Add(new Filter("[Warehouse].[Name]", "Newcastle"));

                warehouseStockItemViews.Query.Find();

                WarehouseStockItemView warehouseStockItemView = null;
                // The first row with positive free stock wins and rows at zero or below are passed
                // over. If none qualifies, the line is delivered direct from the supplier.
                foreach(WarehouseStockItemView wsi in warehouseStockItemViews)
                {
                    if (wsi.FreeStockAvailable>0)
                    {
                        warehouseStockItemView = wsi;
                        break;
                    }
                }

                POPStandardItemLine popstandLine = new POPStandardItemLine();
                popstandLine.POPOrderReturn = popOrd;
                popstandLine.Item = stockItem;

                // dirct delivery
                if (warehouseStockItemView == null)
                {
                    popstandLine.DeliveryDirectFromSupplier = true;
                    // set the delivery address
                    SetStandardItemDeliveryAddress(popstandLine);
                }
                else
                {
                    // With free stock found, the line is booked against that warehouse item
                    // instead of a delivery address.
                    popstandLine.WarehouseItem = warehouseStockItemView.WarehouseItem;
                }

                // set the item unit
                Sage.Accounting.Stock.StockItemUnit stockItemUnit = GetStockItemUnit(stockItem, "1 Pack");
                // If no buying unit called 1 Pack exists, the line keeps whatever buying unit it
                // already had.
                if (stockItemUnit != null)
                {
                    popstandLine.BuyingUnit = stockItemUnit;
                }

                // Fixed test values: a quantity of one at a unit buying price of 100.
                popstandLine.LineQuantity = 1;
                popstandLine.UnitBuyingPrice = 100;
                popOrd.Lines.Add(popstandLine);

                // Post the trade line and preset the Return Quantity
                popstandLine.Post(ledger.Setting.RecordCancelledOrdLines);
            }

            // Confirm and post run after the line has been posted, so the line is part of the
            // order when it is confirmed.
            popOrd.Confirm();
            popOrd.Post();

            // save the reference of the created order:
            Console.WriteLine(popOrd.DocumentNo);
            
        }


        /// <summary>
        /// Fills a direct-delivery client address on the line. This sets DeliveryDirectFromSupplier
        /// to true every time, so it is called only for a line with no warehouse.
        /// </summary>
        private static void SetStandardItemDeliveryAddress(POPStandardItemLine popStandardItemLine)
        {
            // tell the system we are shipping to a different location
            popStandardItemLine.DeliveryDirectFromSupplier = true;

            // populate the delivery location data
            POPOrdReturnLineDelAddress delAddress = popStandardItemLine.DirectDeliveryAddress;

            // specify that what we are utilising is a delivery address, just so the API knows
            // which section arriving data is going against

            // This will be a client delivery address, mast set the AddressTypeEnum and Source

            delAddress.DeliveryAddressType = Sage.Accounting.POP.POPDeliveryAddressTypeEnum.Client;
            delAddress.Source = 0;
            // assigned detail
            delAddress.PostalName = "Sample Trading Ltd";

            delAddress.AddressLine1 = "Unit 1 Example Business Park";
            delAddress.AddressLine2 = "Example Road";
            delAddress.AddressLine3 = "Sampletown";
            delAddress.AddressLine4 = "Sampleshire";
            delAddress.PostCode = "ZZ1 1ZZ";

        }



        //------------------------------------//

        private static Sage.Accounting.Stock.StockItemUnit GetStockItemUnit(Sage.Accounting.Stock.StockItem stockItem, string stockItemUnitName)
        {
            // get the stock item unit which matches the stock unit name passed in for the item requested
            Sage.Accounting.Stock.StockItemUnit stockItemUnit = null;
            // Three filters narrow the views to one item, buying units only and the exact unit
            // name. Find runs the query, and the first match is returned if there is one;
            // otherwise the result is null.
            Sage.Accounting.Stock.Views.StockItemUnitViews stockItemUnitViews = new Sage.Accounting.Stock.Views.StockItemUnitViews();

            // specify which stock item unit views to retrieve
            stockItemUnitViews.Query.Filters.Add(
                new Sage.ObjectStore.Filter("ItemID", stockItem.Item));
            stockItemUnitViews.Query.Filters.Add(
                new Sage.ObjectStore.Filter("UnitOfMeasureTypeID", Sage.Accounting.Stock.UnitTypeEnum.Buying));
            stockItemUnitViews.Query.Filters.Add(
                new Sage.ObjectStore.Filter("Name", stockItemUnitName));

            // run the query specified by the filters
            stockItemUnitViews.Find();

            // return the first stock item unit we find from the query
            if (stockItemUnitViews.First != null)
            {
                // When several units match, only the first one returned is used.
                stockItemUnit = stockItemUnitViews.First.StockItemUnit;
            }

            // return the stock item unit in its current state
            return stockItemUnit;

            
        }


        /// <summary>
        /// Writes install or debug settings under HKLM, which needs administrator rights. Only some
        /// of the parameters are stored; the log, folder, port and level values are not written. A
        /// failure is logged and not rethrown. The passwords are stored encrypted with the
        /// machine's data protection key, which the service decrypts whatever account it runs as.
        /// </summary>
        private static void SaveSettings(string Log, string V1Location, string SageUser,
            string SagePassword, string DbCsQuery, string ArchServer, string ArchWritePort,
            string ArchUser, string ArchPassword, string iniFile, string WatchPath, string QueryFlag, string LogLevel)
        {
            try
            {
                const string userRoot = "HKEY_LOCAL_MACHINE";
                const string subkey = "SOFTWARE\\Example Software\\V1SageUpload";
                const string keyName = userRoot + "\\" + subkey;

                // Registry.SetValue creates the key path if it does not exist yet, and each value
                // is written as a string.
                Registry.SetValue(keyName, "UploadIniFile", iniFile);
                Registry.SetValue(keyName, "ArchServer", ArchServer);
                Registry.SetValue(keyName, "ArchUser", ArchUser);
                Registry.SetValue(keyName, "ArchPassword", Protect(ArchPassword));
                Registry.SetValue(keyName, "DbCsQuery", DbCsQuery);

                Registry.SetValue(keyName, "SageUser", SageUser);
                // Protect throws while encoding a null password, and the catch below only logs it.
                // So a null SagePassword leaves SageUser written but neither SagePassword nor
                // QueryFlag.
                Registry.SetValue(keyName, "SagePassword", Protect(SagePassword));

                Registry.SetValue(keyName, "QueryFlag", QueryFlag);
            }
            catch (Exception ex)
            {
                Feedback.Log.LogMessage("Setting Registry Value: " + Feedback.Log.ExceptionToString(ex, IniValues.LogLevel));
                
            }

        }





        /// <summary>
        /// Encodes the password as UTF-8 and encrypts it with DPAPI under the local machine scope
        /// with no extra entropy. The result is Base64-encoded so it fits a string registry value.
        /// </summary>
        private static string Protect(string Password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Reverses Protect by Base64 decoding, DPAPI decrypting under the machine scope, then
        /// UTF-8 decoding. Text that is not Base64 raises FormatException, and Base64 that is not a
        /// machine-protected blob raises CryptographicException; both give back the stored text.
        /// </summary>
        private static string Unprotect(string Stored)
        {
            // A password that an earlier install wrote unencrypted is read as it stands.
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Stored), null, DataProtectionScope.LocalMachine)); }
            catch (FormatException) { return Stored; }
            catch (CryptographicException) { return Stored; }
        }

        /// <summary>
        /// Prints the accepted command line forms for batch, debug and install use. It does not end
        /// the process; Main simply returns afterwards.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine(" Incorect number or no parameters supplied ");
            Console.WriteLine("Command Line: XMLFile SageUser SagePassword DbArchiveUser DbArchivePassword IniFile");
            Console.WriteLine(" ");
            Console.WriteLine("*********************************************************************************");
            Console.WriteLine("Debug Service: -debug -u <ArchiveUser> -p <Archive Password> -g <Sage User> -r <Sage Password> -i <Ini file> ");
            Console.WriteLine("*********************************************************************************");
            Console.WriteLine("Install Service: -install \"DbV1SageInvoiceUploadService\" -u <ArchiveUser> -p <Archive Password> -g <Sage User> -r <Sage Password> -i <Ini file> ");
        }

        /// <summary>
        /// Restores the saved credentials and ini path from HKLM, then reads and checks the ini
        /// file. When the key itself is missing, Registry.GetValue returns null and ToString
        /// throws. The error is logged and loading moves on with the values already in Params. A
        /// missing value under an existing key gives the empty default instead.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                const string userRoot = "HKEY_LOCAL_MACHINE";
                const string subkey = "SOFTWARE\\Example Software\\V1SageUpload";
                const string keyName = userRoot + "\\" + subkey;

                Params.iniFile = Registry.GetValue(keyName, "UploadIniFile", "").ToString();

                Params.ArchUser = Registry.GetValue(keyName, "ArchUser", "").ToString();
                Params.ArchPass = Unprotect(Registry.GetValue(keyName, "ArchPassword", "").ToString());

                Params.SageUser = Registry.GetValue(keyName, "SageUser", "").ToString();
                Params.SagePassword = Unprotect(Registry.GetValue(keyName, "SagePassword", "").ToString());
            }
            catch (Exception e)
            {
                Log.LogMessage("Error Loading Settings from Registry: " + e.Message);
            }

            // try to load the ini file. 
            try
            {

                Read_IniFile();
                Check_IniFile();
            }
            catch (Exception e)
            {
                // The path and message are run together; for example, a missing app.ini gives:
                // Could not read the ini file app.iniIni file not Found.
                throw new Exception("Could not read the ini file " + Params.iniFile + e.Message);
            }
        }

        /// <summary>
        /// Fills IniValues from the [Main] section. An absent key comes back as an empty string,
        /// and nothing is checked here beyond the file existing.
        /// </summary>
        public static void Read_IniFile()
        {
            if (!File.Exists(Params.iniFile))
            {
                throw new Exception("Ini file not Found");
            }

            IniValues.Nominals = GetIniValue("Main", "Nominals", Params.iniFile);
            IniValues.ArchTable = GetIniValue("Main", "DbArchive_PI_Table", Params.iniFile);
            IniValues.ArchServer = GetIniValue("Main", "DbArchive_Server", Params.iniFile);
            IniValues.ArchReadPort = GetIniValue("Main", "DbArchive_Read_Port", Params.iniFile);
            IniValues.ArchWritePort = GetIniValue("Main", "DbArchive_Write_Port", Params.iniFile);

            IniValues.LogLevel = GetIniValue("Main", "LogLevel", Params.iniFile);
            IniValues.DbCsQuery = GetIniValue("Main", "DbCSQuery", Params.iniFile);
            IniValues.WatchPath = GetIniValue("Main", "WatchPath", Params.iniFile);
            IniValues.Processed = GetIniValue("Main", "Processed", Params.iniFile);
            IniValues.Failed = GetIniValue("Main", "Failed", Params.iniFile);
            IniValues.V1Folder = GetIniValue("Main", "WorkingDirectory", Params.iniFile);

            IniValues.LogFile = GetIniValue("Main", "LogFile", Params.iniFile);
            IniValues.QueryFlag = GetIniValue("Main", "QueryFlag", Params.iniFile);

        }

        /// <summary>
        /// The 255-character buffer caps a returned value at 254 characters and cuts off longer ini
        /// values; the path is trimmed before the call.
        /// </summary>
        public static string GetIniValue(string Section, string Key, string iniPath)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, iniPath.Trim());
            return temp.ToString();

            
        }

        /// <summary>
        /// Checks run in order and the first failure throws; the catch rethrows a new exception
        /// carrying only the message. LogLevel and DbArchive_Write_Port must parse as Int32, so a
        /// missing entry fails, while the read port only has to be present.
        /// </summary>
        public static void Check_IniFile()
        {
           
            int x = 0;
            try
            {
                if (!int.TryParse(IniValues.LogLevel, out x))
                    throw new Exception("LogLevel ('" + IniValues.LogLevel
                        + "') must be numeric in " + Params.iniFile);

                if (!int.TryParse(IniValues.ArchWritePort, out x))
                    throw new Exception("Port-number ('" + IniValues.ArchWritePort + "') must be numeric in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.ArchTable))
                    throw new Exception("There must be a variable \"DbArchive_PI_Table\" in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.ArchServer))
                    throw new Exception("There must be a variable \"DbArchive_Server\" in " + Params.iniFile);

                if (Params.ArchPass == null)
                    throw new Exception("Archive Password must be specified");

                if (string.IsNullOrEmpty(IniValues.ArchWritePort))
                    throw new Exception("There must be a variable DbArchive_Write_Port in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.ArchReadPort))
                    throw new Exception("There must be a variable \"DbArchive_Read_Port in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.ArchTable))
                    throw new Exception("There must be a variable \"DbArchive_PI_Table\" in " + Params.iniFile);

                if (Params.ArchUser == null)
                    throw new Exception("Archive user must be specified");

                // The watch, processed and failed folder checks apply only when running as a
                // service.
                if (string.IsNullOrEmpty(IniValues.WatchPath) && runningAsService)
                    throw new Exception("Watch Path must be specified in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.DbCsQuery))
                    throw new Exception("There must be a variable \"DbCsQuery\" in " + Params.iniFile);

                if (!Directory.Exists(IniValues.WatchPath) && runningAsService)
                    throw new Exception("Watch Folder " + IniValues.WatchPath + " does not exist.");

                if (!Directory.Exists(IniValues.Processed) && runningAsService)
                    throw new Exception("Processed Folder " + IniValues.Processed + " does not exist.");

                if (!Directory.Exists(IniValues.Failed) && runningAsService)
                    throw new Exception("Failed Folder " + IniValues.Failed + " does not exist.");

                if (string.IsNullOrEmpty(IniValues.Nominals))
                    throw new Exception("There must be a variable \"Nominals\" set to \"Project\" or \"Order\" in " + Params.iniFile);

                if (string.IsNullOrEmpty(IniValues.LogFile))
                    throw new Exception("A log file must be specified");

                string fullLogPath = IniValues.LogFile;

                // A LogFile value with no directory part, such as upload.log, has no existing
                // directory to find, so the log file must be given with its folder.
                if (!Directory.Exists(Path.GetDirectoryName(fullLogPath)))
                {
                    throw new Exception("Log file directory does not exist");
                }
            }
            catch (Exception e)
            {

                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Walks the arguments from index arg, reading a flag and then its value; for example, -u
        /// bob -i app.ini sets the archive user and the ini path. An unknown two-character flag is
        /// skipped without taking a value, so in -x foo the token foo is read as a flag, is longer
        /// than two characters and throws. A flag at the very end leaves its setting unchanged. Any
        /// failure is logged and returned as false.
        /// </summary>
        public static bool ParseAppSpecificArguments(int arg, string[] argv)
        {
            try
            {
                while (arg < argv.Length)
                {
                    Params.flag = argv[arg++];
                    if (Params.flag.Length > 2)
                        throw new Exception("Expected a flag. Got " + Params.flag);
                    switch (Params.flag)
                    {
                        // -u ArchiveUser:
                        case "-u":
                            if (arg < argv.Length) Params.ArchUser = argv[arg++];
                            break;

                        // -p ArchivePassword:
                        case "-p":
                            if (arg < argv.Length) Params.ArchPass = argv[arg++];
                            break;

                        // -g <Sage User>
                        case "-g":
                            if (arg < argv.Length)
                            {
                                Params.SageUser = argv[arg++];
                            }
                               
                            break;

                        // -r <Sage Password>
                        case "-r":
                            if (arg < argv.Length)
                            {
                                Params.SagePassword = argv[arg++];
                            }
                            break;

                        // -i <Ini file>
                        case "-i":
                            if (arg < argv.Length) Params.iniFile = argv[arg++];
                            break;


                    }
                }
                // Null means no -i flag has set the ini path.
                if (Params.iniFile == null) throw new Exception("An ini file must be specified");

                if (!File.Exists(Params.iniFile)) throw new Exception("Ini file " + Params.iniFile + " does not exist");
                Read_IniFile();
                Check_IniFile();
                return true;
            }
            catch (Exception e)
            {
                Log.LogMessage("Parse problem:" + e.Message);
                return false;
            }
        }


    }

    /// <summary>
    /// Console-only writer; nothing here reaches the log files.
    /// </summary>
    internal static class ServiceLog
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
