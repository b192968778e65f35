namespace BrideRo
{
    using System.Runtime.InteropServices;

    using System;
    using System.IO;
    using System.Linq;

    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;

    using BrideRo.Classes;

    /// <summary>
    /// The main ICQWrapper class
    /// </summary>
    public class ICQWrapper : IDisposable
    {
        #region Protected Instance Variables

        /// <summary>
        /// The ICQInterface cpp object instance
        /// </summary>
        protected object m_ICQInterface;

        /// <summary>
        /// The managed thread process object instance
        /// </summary>
        protected ICQThread m_icqThread = null;
        #endregion

        #region Imports

        [DllImport("ICQInterface.dll", EntryPoint="Squaraus")]
        internal static extern int Squaraus([MarshalAs(UnmanagedType.Struct)] ref object objObject);

        [DllImport("ICQInterface.dll", EntryPoint="Katoblepa")]
        internal static extern int Katoblepa([MarshalAs(UnmanagedType.Struct)] ref object objObject);

        [DllImport("ICQInterface.dll", EntryPoint="Sbarabaus")]
        internal static extern int Sbarabaus([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Giovane")]
        internal static extern int Giovane([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="SuperGiovane")]
        internal static extern int SuperGiovane([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Pinocchio")]
        internal static extern int Pinocchio([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Jonathan")]
        internal static extern int Jonathan([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="BimboGigi")]
        internal static extern int BimboGigi([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Jurgen")]
        internal static extern int Jurgen([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Nico")]
        internal static extern int Nico([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Cobalto")]
        internal static extern int Cobalto([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Ted")]
        internal static extern int Ted([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objType, [MarshalAs(UnmanagedType.Struct)] ref object objID, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Ludmillo")]
        internal static extern int Ludmillo([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Gualtiero")]
        internal static extern int Gualtiero([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);

        [DllImport("ICQInterface.dll", EntryPoint="Francine")]
        internal static extern int Francine([MarshalAs(UnmanagedType.Struct)] ref object objObject, [MarshalAs(UnmanagedType.Struct)] ref object objString);
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the ICQWrapper object
        /// </summary>
        public int Initialize()
        {
            int retVal = 0;
            object objTemp = null;

            // Calling Initialize again first releases the native instance already held, before
            // creating a new one.
            if (m_ICQInterface != null)
            {
                // Deallocate the ICQ interface if its not null
                this.Finalize();
            }

            // The native call fills objTemp by reference, and the result is stored only when it
            // returns 0, so a failed call leaves the field unchanged.
            if ((retVal = Squaraus(ref objTemp)) == 0)
            {
                // on success, store the pointer object
                this.m_ICQInterface = objTemp;
                objTemp = null;
            }

            return retVal;
        }

        /// <summary>
        /// Finalize the ICQWrapper object
        /// </summary>
        public int Finalize()
        {
            int retVal = 0;

            if (this.m_ICQInterface != null)
            {
                // The instance is passed by reference, so the native side may replace the stored
                // object.
                retVal = Katoblepa(ref m_ICQInterface);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the path of the pat base config file.
        /// </summary>
        /// <param name="filePATConfigBase">The path of the file.</param>
        public int SetPATConfigBase(string filePATConfigBase)
        {
            // This code is returned whenever no native instance is held, that is, when Initialize
            // has not succeeded. The same default appears in every native-backed method.
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                // Call Giovane method
                object objString0 = filePATConfigBase;
                retVal = Giovane(ref m_ICQInterface, ref objString0);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the path of the optional pat override config file.
        /// </summary>
        /// <param name="filePATConfigBase">The path of the file.</param>
        public int SetPATConfigOverride(string filePATConfigBase)
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                // Call SuperGiovane method
                object objString0 = filePATConfigBase;
                retVal = SuperGiovane(ref m_ICQInterface, ref objString0);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the path of the working directory.
        /// </summary>
        /// <param name="rootDirectory">The path of the directory.</param>
        public int SetPATRootDirectory(string rootDirectory)
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                // Call Sbarabaus method
                object objString0 = rootDirectory;
                retVal = Sbarabaus(ref m_ICQInterface, ref objString0);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the detailed license information.
        /// </summary>
        /// <param name="icqLicense">The license information as output.</param>
        /// <returns></returns>
        public int GetLicense(ref ICQLicense icqLicense)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Jonathan method
                objString0 = "";
                // An empty string is passed in, and the native side replaces it with JSON output
                // that is then deserialized.
                retVal = Jonathan(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the license object
                icqLicense = JSONHelper.Deserialize<ICQLicense>(jsonString);
            }

            return retVal;
        }

        /// <summary>
        /// Save the license information in disk.
        /// </summary>
        /// <param name="licenseFileName">Name of the license file.</param>
        /// <returns></returns>
        public int SaveLicense(string licenseFileName)
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                // Call BimboGigi method
                object objString0 = licenseFileName;
                retVal = BimboGigi(ref m_ICQInterface, ref objString0);
            }

            return retVal;
        }


        /// <summary>
        /// Loads configuration from DB.
        /// </summary>
        /// <param name="icqConfig">The icq configuration.</param>
        /// <returns></returns>
        public int LoadConfig(ref ICQResult icqConfig)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Jurgen method
                objString0 = "";
                retVal = Jurgen(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the configuration object
                icqConfig = JSONHelper.Deserialize<ICQResult>(jsonString);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the configuration from the configuration tables in DB.
        /// </summary>
        /// <param name="icqConfig">The configuration.</param>
        public int GetConfig(ref ICQResult icqConfig)
        {
            // Passes -1 as the type and null as the id on to the native side, in place of a
            // specific object.
            return GetConfig(-1, null, ref icqConfig);
        }


        /// <summary>
        /// Gets configurations from the configuration tables in DB
        /// given the datatype/object argument
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="objectID">The object identifier.</param>
        /// <param name="icqConfig">The configuration data.</param>
        public int GetConfig(long objectType, long? objectID, ref ICQResult icqConfig)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";
            object objType = objectType;
            // A null objectID is boxed as a null object, so the native side receives no id value
            // at all.
            object objID = objectID;

            if (this.m_ICQInterface != null)
            {
                // Call Ted method
                objString0 = "";
                retVal = Ted(ref m_ICQInterface, ref objType, ref objID, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the configuration object
                icqConfig = JSONHelper.Deserialize<ICQResult>(jsonString);
            }

            return retVal;
        }


        /// <summary>
        /// Sets the configuration in DB
        /// The configs types where each row data is null or id is below or equal to zero
        /// will be treated as rows to be deleted from the configuration tables
        /// </summary>
        /// <param name="icqConfig">The configuration.</param>
        public int SetConfig(ref ICQResult icqConfig)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // The counts are recomputed from the lists just before serializing, so the counts
                // sent to the native side always match the number of rows actually sent, whatever
                // the caller left in them.
                icqConfig.configscount_020 = icqConfig.configs_020.Count();
                icqConfig.configscount_030 = icqConfig.configs_030.Count();
                icqConfig.configscount_031 = icqConfig.configs_031.Count();
                icqConfig.configscount_040 = icqConfig.configs_040.Count();
                icqConfig.configscount_Counties = icqConfig.configs_Counties.Count();

                jsonString = JSONHelper.Serialize<ICQResult>(icqConfig);

                // Call Francine method
                objString0 = jsonString;
                // The full configuration is sent as one JSON string, and rows marked for deletion
                // travel in the same payload as the others.
                retVal = Francine(ref m_ICQInterface, ref objString0);
            }

            return retVal;
        }


        /// <summary>
        /// Sets the configuration in DB
        /// The configs types where each row data is null or id is below or equal to zero
        /// will be treated as rows to be deleted from the configuration tables
        /// </summary>
        /// <param name="icqConfig">The configuration.</param>
        /// <exception cref="System.Exception">The last error.</exception>
        public int SetConfigEx(ref ICQResult icqConfig)
        {
            int retVal;
            // On any non-zero code, the native status is read and its lasterror text is thrown, so
            // the caller gets a message instead of a code; with no native instance there is no
            // status, and the message says so.
            if ((retVal = SetConfig(ref icqConfig)) != 0)
            {
                ICQStatus icqStatus = null;
                this.GetMTStatus(ref icqStatus);

                throw new Exception(icqStatus != null ? icqStatus.lasterror : "Processo non inizializzato !");
            }
            return retVal;
        }


        /// <summary>
        /// Delete configuration from the configuration tables
        /// The configs types where each row data is null or id is below or equal to zero
        /// will be treated as rows to be deleted from the configuration tables
        /// </summary>
        /// <param name="objectType">Type of the object 0x20, 0x30, 0x31 or 0x40.</param>
        /// <param name="objectID">The object identifier.</param>
        public int DeleteConfig(long objectType, long objectID)
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                ICQResult icqConfig = new ICQResult();
                switch (objectType)
                {
                    case 0x20:
                        ICQResult020 config_020 = new ICQResult020();
                        // A row is deleted by sending it with a non-positive id, so the given id
                        // is negated. For example, objectID 12 is sent as -12. An objectType other
                        // than 0x20, 0x30, 0x31 or 0x40 adds no row, and SetConfig is still called
                        // with empty lists.
                        config_020.objectid = -objectID;
                        icqConfig.configs_020.Add(config_020);
                        break;

                    case 0x30:
                        ICQResult030 config_030 = new ICQResult030();
                        config_030.objectid = -objectID;
                        icqConfig.configs_030.Add(config_030);
                        break;

                    case 0x31:
                        ICQResult031 config_031 = new ICQResult031();
                        config_031.objectid = -objectID;
                        icqConfig.configs_031.Add(config_031);
                        break;

                    case 0x40:
                        ICQResult040 config_040 = new ICQResult040();
                        config_040.objectid = -objectID;
                        icqConfig.configs_040.Add(config_040);
                        break;
                }

                // Deletion goes through SetConfig, so the list counts are filled in the same way
                // as for a normal save.
                retVal = this.SetConfig(ref icqConfig);
            }

            return retVal;
        }


        /// <summary>
        /// Delete configuration from the configuration tables
        /// The configs types where each row data is null or id is below or equal to zero
        /// will be treated as rows to be deleted from the configuration tables
        /// </summary>
        /// <param name="objectType">Type of the object 0x20, 0x30, 0x31 or 0x40.</param>
        /// <param name="objectID">The object identifier.</param>
        /// <exception cref="System.Exception">The last error.</exception>
        public int DeleteConfigEx(long objectType, long objectID)
        {
            int retVal;
            if ((retVal = this.DeleteConfig(objectType, objectID)) != 0)
            {
                ICQStatus icqStatus = null;
                this.GetMTStatus(ref icqStatus);

                throw new Exception(icqStatus != null ? icqStatus.lasterror : "Processo non inizializzato !");
            }
            return retVal;
        }


        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="icqConfig">The configuration.</param>
        public int SaveConfig(ref ICQResult icqConfig)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Nico method
                objString0 = "";
                // The configuration returned by the native call replaces the caller's object
                // through the ref parameter.
                retVal = Nico(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the configuration object
                icqConfig = JSONHelper.Deserialize<ICQResult>(jsonString);
            }

            return retVal;
        }

        /// <summary>
        /// Checks the classes summary.
        /// </summary>
        /// <param name="rootDirectory">The root directory To be processed.</param>
        public int CheckClassesSummary(string rootDirectory)
        {
            object objString0;
            ICQSummary icqFileSummary = null;
            string fileSintesi = null;
            string fileFullPath;
            string jsonString;
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                // First look for SintesiClassi_R.xls
                fileFullPath = Path.Combine(rootDirectory, "SintesiClassi_R.xls");
                if (File.Exists(fileFullPath))
                {
                    fileSintesi = fileFullPath;
                }

                // Look for SintesiClassi_C.xls
                fileFullPath = Path.Combine(rootDirectory, "SintesiClassi_C.xls");
                // SintesiClassi_C.xls is checked after SintesiClassi_R.xls, so when both files
                // exist the C file is the one used.
                if (File.Exists(fileFullPath))
                {
                    fileSintesi = fileFullPath;
                }

                // If neither summary file exists, the native side is not called and the default
                // error code is returned.
                if (!string.IsNullOrEmpty(fileSintesi))
                {
                    icqFileSummary = this.LoadSummaryFromFile(fileSintesi);
                    jsonString = JSONHelper.Serialize<ICQSummary>(icqFileSummary);

                    // Call Pinocchio method
                    objString0 = jsonString;
                    retVal = Pinocchio(ref m_ICQInterface, ref objString0);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Performs the test on the selected configs.
        /// </summary>
        /// <param name="icqTestResult">The test result.</param>
        public int PerformTest(ref ICQResult icqTestResult)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Cobalto method
                objString0 = "";
                // This runs on the calling thread and blocks until the native check returns its
                // result JSON.
                retVal = Cobalto(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the test result object
                icqTestResult = JSONHelper.Deserialize<ICQResult>(jsonString);
            }

            return retVal;
        }


        /// <summary>
        /// Performs the test on the selected configs asynchronously using a managed thread.
        /// </summary>
        public int PerformTestMT()
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_icqThread == null)
            {
                if (this.m_ICQInterface != null)
                {
                    // Initialize thread 
                    this.m_icqThread = new ICQThread();
                    this.m_icqThread.SetWrapper(this);
                    // Process is started and 0 is returned right away. Progress is read through
                    // GetMTStatus and the outcome through GetMTResult.
                    this.m_icqThread.Process();
                    retVal = 0;
                }
            } else
            {
                // Only one background run per wrapper is allowed. Nothing in this class sets
                // m_icqThread back to null, so every call after the first returns 155.
                retVal = 155;
            }

            return retVal;
        }


        /// <summary>
        /// Aborts the test asynchronous test.
        /// </summary>
        public int AbortTestMT()
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Gualtiero method
                objString0 = "";
                retVal = Gualtiero(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize
                ICQResult icqAbort = JSONHelper.Deserialize<ICQResult>(jsonString);
            }

            return retVal;
        }


        /// <summary>
        /// Gets the status of the asynchronous test.
        /// </summary>
        /// <param name="icqStatus">The status.</param>
        /// <returns></returns>
        public int GetMTStatus(ref ICQStatus icqStatus)
        {
            int retVal = unchecked((int)0x8004E025);
            object objString0;
            string jsonString = "";

            if (this.m_ICQInterface != null)
            {
                // Call Ludmillo method
                objString0 = "";
                retVal = Ludmillo(ref m_ICQInterface, ref objString0);
                jsonString = objString0.ToString();

                // Deserialize the status object
                icqStatus = JSONHelper.Deserialize<ICQStatus>(jsonString);

                // Set the completed flag
                if (this.m_icqThread != null)
                {
                    // The completed flag comes from the managed thread's status, not from the
                    // native JSON. With no thread started it is reported as true, so a caller
                    // polling without a background run does not wait forever.
                    icqStatus.completed = this.m_icqThread.ThreadStatus.isCompleted;
                } else
                {
                    icqStatus.completed = true;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Gets the test result asynchronous.
        /// </summary>
        /// <param name="icqResult">The result.</param>
        public int GetMTResult(ref ICQResult icqResult)
        {
            int retVal = unchecked((int)0x8004E025);

            if (this.m_ICQInterface != null)
            {
                if (this.m_icqThread != null)
                {
                    // The result is taken from the managed thread and is not checked for
                    // completion here, so it should be read once GetMTStatus reports completed.
                    icqResult = this.m_icqThread.GetResult();
                    retVal = 0;
                } else
                {
                    icqResult = null;
                    // Returns 1 with a null result when no background run has been started on this
                    // wrapper.
                    retVal = 1;
                }
            }

            return retVal;
        }
        #endregion

        #region Protected Helper Methods

        /// <summary>
        /// Loads the summary from file.
        /// </summary>
        /// <param name="fileSintesi">The file name with full path.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        protected ICQSummary LoadSummaryFromFile(string fileSintesi)
        {
            FileStream fs = null;

            HSSFWorkbook workbook = null;
            HSSFSheet sheetItem = null;
            HSSFRow sheetRow = null;
            HSSFCell sheetCell = null;

            int ind, sheetsCount;
            int rowStart;
            int rowEnd;
            int cellStart;
            int cellEnd;

            string errorLabel = null;
            string errorDetail = null;
            ICQSummary icqFileSummary = new ICQSummary();

            try
            {
                // The label is set before the file is opened, so a failure to open adds the hint
                // that the file may be open in another application.
                errorLabel = "Verificare che il file non sia aperto da un'altra applicazione !";

                // Open the V1 file
                fs = new FileStream(fileSintesi, FileMode.Open, FileAccess.Read, FileShare.Read);
                workbook = new HSSFWorkbook(fs);
                sheetsCount = workbook.NumberOfSheets;

                // Use the first sheet
                if (sheetsCount >= 1)
                {
                    ind = 0; // 0-based index
                    sheetItem = (HSSFSheet)workbook.GetSheetAt(ind);
                    if (sheetItem != null)
                    {
                        // Once the first sheet is available, a later failure is reported with the
                        // hint that the file is damaged or unreadable instead.
                        errorLabel = "File danneggiato o non leggibile.";

                        rowStart = sheetItem.FirstRowNum; // 0-based index
                        // LastRowNum is 0-based and inclusive, so adding 1 makes rowEnd exclusive.
                        // For example, LastRowNum 5 gives the loop rows 1 to 5, after skipping
                        // header row 0.
                        rowEnd = sheetItem.LastRowNum + 1;
                        cellEnd = 10;
                        if (rowStart < 1)
                        {
                            // skip first row
                            rowStart = 1;
                        }

                        // For each row read the first 10 cells
                        // Skipping first row of header and stopping at the first missing row
                        for (int n = rowStart; n < rowEnd; n++)
                        {
                            sheetRow = (HSSFRow)sheetItem.GetRow(n);
                            if (sheetRow == null)
                            {
                                // Reading stops at the first missing row, and any rows after a gap
                                // are ignored.
                                break;
                            }

                            // check first and total number of column
                            cellStart = sheetRow.FirstCellNum;
                            cellEnd = sheetRow.LastCellNum + 1;

                            if (cellStart < 0) cellStart = 0;
                            // Column reading is limited to the first 10 cells of each row.
                            if (cellEnd > 10) cellEnd = 10;

                            // For each cell
                            // Add the classification
                            ICQSummaryClass icqFileSummaryClass = new ICQSummaryClass();
                            // riga holds the 1-based row number as shown in the spreadsheet. For
                            // example, sheet index 3 becomes riga 4.
                            icqFileSummaryClass.riga = n + 1; // 1-based row index

                            ind = 0; // 0-based column index

                            // Columns are read in fixed order 0 to 9, so the spreadsheet column
                            // layout must match this sequence exactly. A missing cell gives null
                            // for text fields and false for flags.
                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.nome = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.gruppo = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.matrice = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.tema = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.descrizione = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.tipodato = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.fonte = HSSFCell_GetValueAsString(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.presente = HSSFCell_GetValueAsBool(sheetCell);

                            // Proprietario Aggiorna Catasto
                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.presenteac = HSSFCell_GetValueAsBool(sheetCell);

                            sheetCell = (HSSFCell)sheetRow.GetCell(ind++);
                            icqFileSummaryClass.utilizzato = HSSFCell_GetValueAsBool(sheetCell);

                            icqFileSummary.summaryentries.Add(icqFileSummaryClass);
                        }

                        // The count is set after the loop, so it equals the number of rows
                        // actually read.
                        icqFileSummary.entriescount = icqFileSummary.summaryentries.Count;
                    }
                }
            } catch (Exception e)
            {
                // Verify if there are message on errorLabel to show
                if (!string.IsNullOrEmpty(errorLabel))
                {
                    // The thrown message is the original exception message, then two HTML line
                    // breaks, then the current hint label.
                    errorDetail = e.Message;
                    errorDetail += "<br><br>";
                    errorDetail += errorLabel;

                    throw new Exception(errorDetail);
                } else
                {
                    throw e;
                }
            } finally
            {
                if (fs != null)
                {
                    // The stream is closed in finally, so the file is released even when reading
                    // throws.
                    fs.Close();
                }
            }

            return icqFileSummary;
        }

        protected string HSSFCell_GetValueAsString(HSSFCell sheetCell)
        {
            string retVal = null;

            if (sheetCell != null)
            {
                // Only text and numeric cells give a value. Formula, boolean, blank and error
                // cells return null.
                if (sheetCell.CellType == CellType.String)
                {
                    retVal = sheetCell.StringCellValue;
                }

                if (sheetCell.CellType == CellType.Numeric)
                {
                    // The number is formatted with the current culture, so the decimal separator
                    // depends on the machine settings.
                    retVal = sheetCell.NumericCellValue.ToString();
                }
            }

            return retVal;
        }

        protected bool HSSFCell_GetValueAsBool(HSSFCell sheetCell)
        {
            string svalue = null;
            double? dvalue = null;

            bool rvalue = false;

            if (sheetCell != null)
            {
                if (sheetCell.CellType == CellType.String)
                {
                    svalue = sheetCell.StringCellValue;
                    if (!string.IsNullOrEmpty(svalue))
                    {
                        // Only the text "SI" in any letter case counts as true, and every other
                        // text is false.
                        if (string.Compare(svalue, "SI", true) == 0)
                        {
                            rvalue = true;
                        }
                    }
                }

                if (sheetCell.CellType == CellType.Numeric)
                {
                    dvalue = sheetCell.NumericCellValue;
                    if (dvalue.HasValue)
                    {
                        // A numeric cell counts as true only when it is greater than zero. Zero
                        // and negative values are false.
                        if (dvalue.Value > 0)
                            rvalue = true;
                    }
                }
            }

            return rvalue;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Finalize();
        }
        #endregion
    }
}
