/*
 * Hosts the local web front end and holds the single shared ICQWrapper plus the active plan id
 * that the PAT_ helpers use. Main prepares the native library and the web assets, starts the OWIN
 * host on the first free port from 8080, opens the browser and then blocks on the console until
 * the user quits. ICQ_InitWrapper must succeed before PAT_EnableConfig, PAT_EnableNode or
 * PAT_SetExpiration, which throw without a wrapper. Plan lookups read the main SQLite database by
 * m_activePATConfig, and plan subfolders for archive and config files are derived only under
 * license types 2 and 16.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Net.Http;
using System.Diagnostics;
using BrideRo;
using BrideRo.Classes;
using ICQClient.Domain;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using ICQClient.Domain.Dao;
using System.Threading.Tasks;
using NPOI.HSSF.UserModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace ICQClient
{
    class Program
    {
        /// <summary>
        /// Set only by ICQ_InitWrapper after every setup step succeeds, and cleared by
        /// ICQ_UninitWrapper. Null means there is no ready wrapper, which the console abort command
        /// and the PAT_Enable and PAT_SetExpiration helpers check for.
        /// </summary>
        protected static ICQWrapper m_icqWrapper = null;
        /// <summary>
        /// Id of the active plan row in the main database. PAT_GetActiveSubDir_Adv treats 0 as no
        /// active plan.
        /// </summary>
        protected static int m_activePATConfig = 0;

        static void Main(string[] args)
		{
            // Ports are tried from portFirstTry up to but excluding portMaxTry, so 8080 through
            // 8099. The first address where WebApp.Start does not throw is kept.
            string baseAddress = "http://localhost";
            int portFirstTry = 8080;
            int portMaxTry = 8100;

            int portCurrent;
            bool started;

            // IntPtr size decides this banner and, in ICQInterface_Prepare, which DLL folder is
            // copied from.
            if (Is64BitApplication() == true)
            {
                Console.WriteLine("IQ4Client (64 bit) - Avvio in corso . . .");
            }
            else
            {
                Console.WriteLine("IQ4Client (32 bit) - Avvio in corso . . .");
            }
            Console.WriteLine("");

            // Both preparations run before the host starts, the DLL copy first, and each swallows
            // its own errors.
            ICQInterface_Prepare();
            Extjs_Prepare();

            started = false;
            portCurrent = portFirstTry;
            // Each port gets one attempt: a thrown exception continues with the next port, and a
            // normal exit breaks out below.
            for (; portCurrent < portMaxTry; portCurrent++)
            {

                string tmpAddStr = baseAddress + ":" + portCurrent.ToString() + "/";
                try
                {
                    // Any exception thrown while starting or serving inside this block goes to the
                    // catch, which moves on to the next port. Leaving the using block disposes the
                    // host and stops the server.
                    using (WebApp.Start<StartUp>(tmpAddStr))
                    {
                        // Opens Home.html in the default browser from a background task after 100
                        // ms, without blocking the key loop below.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(100);

                            Process.Start(tmpAddStr + "Web/Home.html");

                        });

                        started = true;

                        Console.WriteLine("Avviato correttamente sulla porta " + portCurrent.ToString());
                        Console.WriteLine("");

                        Console.WriteLine("Premere un tasto qualsiasi per uscire");

                        Console.WriteLine("");

                        // Key loop state: loop keeps reading after a handled command, hitSequences
                        // marks a '#' command in progress, and manageBuff collects its characters.
                        // blockKey stays 0 here, so '#' can always start a command.
                        bool loop = false;
                        bool hitSequences = false;
                        string manageBuff = "";
                        int blockKey = 0;

                        // Trace for the keys '#', 'a', 'b', 'o', 'r', 't', Esc: '#' only sets
                        // hitSequences, the letters build 'abort', and Esc compares it ignoring
                        // case, requests the abort, resets and sets loop so reading continues. Any
                        // key pressed with no command in progress, Esc included, ends the loop and
                        // shuts down.
                        do
                        {
                            loop = false;
                            // ReadKey(true) does not echo, so the typed command stays hidden.
                            ConsoleKeyInfo cki = Console.ReadKey(true);
                            if (cki.Key == ConsoleKey.Escape)
                            {
                                if (hitSequences == true)
                                {
                                    // An Esc that ends any other text just discards it, and the
                                    // abort is only requested when a wrapper has been initialized.
                                    if (string.Compare(manageBuff, "ABORT", true) == 0)
                                    {
                                        ICQWrapper icqw = ICQ_GetWrapper();
                                        if (icqw != null)
                                        {
                                            icqw.AbortTestMT();
                                            Console.WriteLine("Richiesta interruzione operazione inoltrata. Attendere . . .");
                                        }
                                    }
                                    manageBuff = "";
                                    hitSequences = false;
                                    loop = true;
                                }
                            }
                            // Checked before the '#' test, so the opening '#' is not buffered
                            // while a later '#' is.
                            if (hitSequences)
                            {
                                manageBuff += cki.KeyChar;
                            }
                            if ((cki.KeyChar == '#') && (blockKey == 0))
                            {
                                hitSequences = true;
                            }
                        }
                        while ((loop == true) || (hitSequences == true));

                        Console.WriteLine("Arresto in corso . . .");

                    }
                }
                catch (Exception)
                {
                    continue;
                }
                // Reached only after the host started and the user quit, so no further ports are
                // tried.
                break;
            }

            // started stays false only when every port in the range failed.
            if (!started)
            {
                Console.WriteLine("Impossibile avviare a causa di un problema di rete !!!");
                Console.WriteLine("Si consiglia di contattare l'assistenza tecnica.");

                Console.ReadKey();
            }
            
        }

        /// <summary>
        /// Unpacks the ExtJS bundle into web\extjs4 under the working directory, overwriting files
        /// in place, unless the extjs4_Rev3.txt marker already exists there. Any failure is caught,
        /// and startup goes on without the assets.
        /// </summary>
        protected static void Extjs_Prepare()
        {
            string tmpPath;
            string tmpPath_base;
            string tmpPath_check;

            string tmpPath_zip;

            try
            {
                tmpPath = ProgramDefinitions.ICQRootPath_Default;

                tmpPath_base = Path.Combine(tmpPath, @"web\extjs4");
                tmpPath_check = Path.Combine(tmpPath_base, @"extjs4_Rev3.txt");

                if (File.Exists(tmpPath_check) == true)
                {
                    return;
                }

                Console.WriteLine("Preparazione ambiente in corso . . .");

                tmpPath_zip = Path.Combine(tmpPath_base, @"extjs4_Rev3.zip");
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(tmpPath_zip))
                {
                    zip.ExtractAll(tmpPath_base, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }

                Console.WriteLine("Completato preparazione ambiente");
            }
            catch (Exception ex)
            {
                tmpPath_zip = ex.Message;
            }
        }

        /// <summary>
        /// Copies the ICQInterface.dll matching the process bitness from the x64 or x86 subfolder
        /// into the working directory, so a 64-bit process gets the x64 build. The existence check
        /// uses the bare file name, which resolves against the current directory, the same folder
        /// ICQRootPath_Default returns, so the copy only happens while the file is absent. All
        /// errors are caught and ignored.
        /// </summary>
        protected static void ICQInterface_Prepare()
        {
            string tmpPath = "";
            string exDllPath = "";
            string nowDllPath = "";

            try
            {
                tmpPath = ProgramDefinitions.ICQRootPath_Default;

                string fileName = "ICQInterface.dll";

                if (Is64BitApplication() == true)
                {
                    exDllPath = Path.Combine(tmpPath, @"x64");
                }
                else
                {
                    exDllPath = Path.Combine(tmpPath, @"x86");
                }

                nowDllPath = Path.Combine(tmpPath, fileName);

                if (File.Exists(fileName) == true)
                {
                    return;
                }

                Console.WriteLine("Preparazione sistema in corso . . .");

                string fileSrc = Path.Combine(exDllPath, fileName);
                File.Copy(fileSrc, nowDllPath);

                Console.WriteLine("Completato preparazione sistema");
            }
            catch (Exception ex)
            {
                tmpPath = ex.Message;
            }
        }

        /// <summary>
        /// Builds a fresh wrapper and publishes it in m_icqWrapper only after every step returns 0.
        /// The order is: Initialize, point the override at License.xml and read the license, set
        /// ICQConfig_Base.xml as base, set the active plan's ICQConfig_Ovr.xml as override if that
        /// file exists, then LoadConfig and GetConfig. Any old wrapper is released first, so after
        /// a failure m_icqWrapper is null, the half-built wrapper is finalized and the exception
        /// reaches the caller.
        /// </summary>
        internal static ICQWrapper ICQ_InitWrapper()
        {
            string licConfigPath = "";
            string baseConfigPath = "";
            string ovrConfigPath = "";

            ICQLicense iql = null;

            ICQWrapper icqw = null;

            ICQResult loadedConfig = null;
            ICQResult config = null;

            try
            {
                ICQ_UninitWrapper();
                
                licConfigPath = ConfigurationManager.AppSettings["ICQLicensePath"];
                if (string.IsNullOrEmpty(licConfigPath))
                {
                    licConfigPath = ProgramDefinitions.ICQConfigPath_Default;
                }

                baseConfigPath = ConfigurationManager.AppSettings["ICQConfigPath"];
                if (string.IsNullOrEmpty(baseConfigPath))
                {
                    baseConfigPath = ProgramDefinitions.ICQConfigPath_Default;
                }

                icqw = new ICQWrapper();
                if (icqw.Initialize() != 0)
                {
                    throw new Exception("Fallita inizializzazione");
                }

                // License.xml is read from the license folder, the same place License.GetLicense
                // uses. The override is set again below when a plan override file exists.
                ovrConfigPath = Path.Combine(licConfigPath, "License.xml");
                icqw.SetPATConfigOverride(ovrConfigPath);

                iql = null;
                if (icqw.GetLicense(ref iql) != 0)
                {
                    throw new Exception("Fallito test licenza");
                }

                baseConfigPath = Path.Combine(baseConfigPath, "ICQConfig_Base.xml");

                if (icqw.SetPATConfigBase(baseConfigPath) != 0)
                {
                    throw new Exception("Impossibile impostare file configurazione di base");
                }

                // With no plan subfolder this is ICQConfig_Ovr.xml directly in the config folder.
                // On error it is empty, File.Exists returns false and no plan override is applied.
                ovrConfigPath = PAT_GetOverrideConfigFileName();
                if (System.IO.File.Exists(ovrConfigPath) == true)
                {
                    if (icqw.SetPATConfigOverride(ovrConfigPath) != 0)
                    {
                        throw new Exception("Impossibile impostare file configurazione specifico");
                    }
                }

                loadedConfig = null;
                if (icqw.LoadConfig(ref loadedConfig) != 0)
                {
                    throw new Exception("Impossibile leggere configurazione del PAT");
                }

                config = null;
                if (icqw.GetConfig(ref config) != 0)
                {
                    throw new Exception("Impossibile ricavare configurazione del PAT");
                }
                               
                m_icqWrapper = icqw;
            }
            catch (Exception)
            {
                if (icqw != null)
                {
                    icqw.Finalize();
                    icqw = null;
                }
                throw;
            }


            // The same object ICQ_GetWrapper now hands out.
            return m_icqWrapper;
        }

        internal static ICQWrapper ICQ_GetWrapper()
        {
            return m_icqWrapper;
        }

        /// <summary>
        /// The finally clears m_icqWrapper even when Finalize throws, so ICQ_GetWrapper no longer
        /// returns it, while the exception still propagates.
        /// </summary>
        internal static void ICQ_UninitWrapper()
        {
            try
            {
                if (m_icqWrapper != null)
                {
                    m_icqWrapper.Finalize();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally {
                m_icqWrapper = null;
            }
        }

        internal static int PAT_GetActiveConfig()
        {
            return m_activePATConfig;
        }

        internal static void PAT_SetActiveConfig(int config) {
            m_activePATConfig = config;
        }

        /// <summary>
        /// Archive root from the ICQArchivePath setting or the default, plus the active plan's
        /// subfolder when one applies. For example, Archive with '12_34_Alfa' gives
        /// Archive\12_34_Alfa, and with no subfolder the bare root is returned.
        /// </summary>
        internal static string PAT_GetDefaultPATRoot()
        {
            string archivepath = ConfigurationManager.AppSettings["ICQArchivePath"];
            if (string.IsNullOrEmpty(archivepath))
            {
                archivepath = ProgramDefinitions.ICQArchivePath_Default;
            }

            string activeSubDir = PAT_GetActiveSubDir();
            if (!string.IsNullOrEmpty(activeSubDir))
            {
                archivepath = Path.Combine(archivepath, activeSubDir);
            }

            return archivepath;
        }

        /// <summary>
        /// Returns the active plan's NOME only for license types 2 and 16, the values License maps
        /// from 0x02 and 0x10. For other types, or when no row matches, it returns an empty string.
        /// </summary>
        internal static string PAT_GetActiveConfigName()
        {
            string theConfig = "";

            switch (ProgramDefinitions.m_ICQLicenseType)
            {
                case 2:
                case 16:
                    {
                        using (SQLiteConnection dic = DbCheckAndCreate.GetMainSqlConnection())
                        {
                            PATDao mainDao = new PATDao(dic);

                            int activeConfig = Program.PAT_GetActiveConfig();

                            ICQClient.Domain.PAT item = mainDao.GetByID(activeConfig);
                            if (item != null)
                            {
                                theConfig = item.NOME;
                            }

                        }
                    }
                    break;
                default: break;
            }

            return theConfig;
        }

        /// <summary>
        /// Under any other license type this returns empty, so every plan shares the base archive
        /// and config folders.
        /// </summary>
        internal static string PAT_GetActiveSubDir()
        {
            string theConfig = "";

            switch (ProgramDefinitions.m_ICQLicenseType)
            {
                case 2:
                case 16:
                    theConfig = PAT_GetActiveSubDir_Adv();
                    break;
                default: break;
            }

            return theConfig;
        }

        /// <summary>
        /// Builds the folder name NUMPROTOCOLLO_NUMARCHIVIO_NOMEARCHIVIO from the active plan.
        /// Empty values fall back to 000, 0000 and PATSenzaNome, an empty NOMEARCHIVIO takes NOME
        /// with 'Comune di' removed, and every space is stripped. Example: NUMPROTOCOLLO '12',
        /// NUMARCHIVIO '3 4' and NOME 'Comune di Alfa' give '12_34_Alfa'. A nonzero id with no
        /// matching row gives '000_0000_PATSenzaNome'. No active plan, or any error, returns null.
        /// </summary>
        internal static string PAT_GetActiveSubDir_Adv()
        {
            string NUMPROTOCOLLO = "";
            string NUMARCHIVIO = "";
            string NOMEARCHIVIO = "";

            string theSubDir = null;
            try
            {

                int activeConfig = Program.PAT_GetActiveConfig();
                if (activeConfig == 0)
                {
                    return theSubDir;
                }

                using (SQLiteConnection dic = DbCheckAndCreate.GetMainSqlConnection())
                {
                    PATDao mainDao = new PATDao(dic);

                    ICQClient.Domain.PAT item = mainDao.GetByID(activeConfig);
                    if (item != null)
                    {
                        NUMPROTOCOLLO = item.NUMPROTOCOLLO;
                        NUMARCHIVIO = item.NUMARCHIVIO;
                        NOMEARCHIVIO = item.NOMEARCHIVIO;
                        if (string.IsNullOrEmpty(NOMEARCHIVIO))
                        {
                            NOMEARCHIVIO = item.NOME;
                            if (!string.IsNullOrEmpty(NOMEARCHIVIO))
                            {
                                // Replace is case-sensitive and removes the text wherever it
                                // occurs in the name.
                                NOMEARCHIVIO = NOMEARCHIVIO.Replace("Comune di", "");
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(NUMPROTOCOLLO))
                    {
                        NUMPROTOCOLLO = "000";
                    }
                    if (string.IsNullOrEmpty(NUMARCHIVIO))
                    {
                        NUMARCHIVIO = "0000";
                    }
                    if (string.IsNullOrEmpty(NOMEARCHIVIO))
                    {
                        NOMEARCHIVIO = "PATSenzaNome";
                    }

                    NUMPROTOCOLLO = NUMPROTOCOLLO.Replace(" ", "");
                    NUMARCHIVIO = NUMARCHIVIO.Replace(" ", "");
                    NOMEARCHIVIO = NOMEARCHIVIO.Replace(" ", "");

                    theSubDir = NUMPROTOCOLLO + "_" + NUMARCHIVIO + "_" + NOMEARCHIVIO;
                }

            }
            catch (Exception)
            {
                theSubDir = null;
            }
            return theSubDir;
        }

        /// <summary>
        /// Path of the override config file: the config folder from ICQConfigPath or the default,
        /// then the plan subfolder if any, then ICQConfig_Ovr.xml. The result is empty only when an
        /// exception occurs.
        /// </summary>
        internal static string PAT_GetOverrideConfigFileName()
        {
            string overrideConfigPath = "";
            string overrideFileName = "";
            string res = "";
            try
            {
                overrideConfigPath = System.Configuration.ConfigurationManager.AppSettings["ICQConfigPath"];
                if (string.IsNullOrEmpty(overrideConfigPath))
                {
                    overrideConfigPath = ProgramDefinitions.ICQConfigPath_Default;
                }
                overrideFileName = PAT_GetActiveSubDir();

                if (!string.IsNullOrEmpty(overrideFileName))
                {
                    res = Path.Combine(overrideConfigPath, overrideFileName, "ICQConfig_Ovr.xml");
                }
                else
                {
                    res = Path.Combine(overrideConfigPath, "ICQConfig_Ovr.xml");
                }
            }
            catch (Exception)
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// Seeds the active plan's override file by copying the shared ICQConfig_Ovr.xml from the
        /// config folder into the plan subfolder, replacing any existing copy, then forces the plan
        /// status to 1. If the two paths are equal, no plan subfolder applies, for example under
        /// other license types, and it throws instead of copying the file onto itself.
        /// </summary>
        internal static void PAT_DefaultConfigOverride()
        {
            string overrideConfigPath = "";
            string overrideFileName = "";
            string baseConfigFilePath = "";
            string theOverridePath = "";
            try
            {
                // Verifica stato configurazione dati principali:
                // Nessuna configurazione Q.C. attiva
                PAT_CheckActiveConfigStatus();

                overrideConfigPath = System.Configuration.ConfigurationManager.AppSettings["ICQConfigPath"];
                if (string.IsNullOrEmpty(overrideConfigPath))
                {
                    overrideConfigPath = ProgramDefinitions.ICQConfigPath_Default;
                }

                theOverridePath = PAT_GetOverrideConfigFileName();
                overrideFileName = System.IO.Path.GetFileName(theOverridePath);

                // For example, with a plan subfolder the override is
                // Config\12_34_Alfa\ICQConfig_Ovr.xml and this base is Config\ICQConfig_Ovr.xml.
                // The comparison ignores case.
                baseConfigFilePath = System.IO.Path.Combine(overrideConfigPath, overrideFileName);
                if (string.Compare(baseConfigFilePath, theOverridePath, true) != 0)
                {
                    // The plan's folder may not exist yet, and File.Copy does not create folders.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(theOverridePath));
                    System.IO.File.Copy(baseConfigFilePath, theOverridePath, true);
                }
                else
                {
                    throw new Exception("Nessuna configurazione Q.C. attiva !");
                }

                // Reset stato configurazione
                PAT_SetActiveConfigStatus(1, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the wrapper a county list through SetConfig. The list has a fixed '000000' entry
        /// first, then the ISTAT code and name of each Comune linked to plan configToEnable, then
        /// ISTATCode as both code and name if given. A nonzero SetConfig result becomes an
        /// exception.
        /// </summary>
        internal static void PAT_EnableConfig(int configToEnable, string ISTATCode = "")
        {
            try
            {
                ICQWrapper icqw;
                ICQResult icqRes = new ICQResult();

                if ((icqw = Program.ICQ_GetWrapper()) == null)
                {
                    throw new Exception("Processo non inizializzato !");
                }
                
                ICQLicenseComune icqlc = new ICQLicenseComune();
                icqlc.codiceistat = "000000";
                icqlc.nome = "000000";
                icqRes.configs_Counties.Add(icqlc);

                // Plan ids at or below 0 add no Comune entries, so with no ISTATCode only the
                // fixed entry is sent.
                if (configToEnable > 0)
                {
                    List<Comune> theseComuni = Program.PAT_GetConfigComuni(configToEnable, null, null);
                    foreach (Comune c in theseComuni)
                    {
                        icqlc = new ICQLicenseComune();
                        icqlc.codiceistat = c.ISTAT;
                        icqlc.nome = c.NOME;
                        icqRes.configs_Counties.Add(icqlc);
                    }
                }

                if (!string.IsNullOrEmpty(ISTATCode))
                {
                    icqlc = new ICQLicenseComune();
                    icqlc.codiceistat = ISTATCode;
                    icqlc.nome = ISTATCode;
                    icqRes.configs_Counties.Add(icqlc);
                }

                if (icqw.SetConfig(ref icqRes) != 0)
                {
                    throw new Exception("Processo durante l'operazione !");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one entry whose code is fixed and whose name is the node, which defaults to '*'
        /// when null or empty. Needs an initialized wrapper.
        /// </summary>
        internal static void PAT_EnableNode(string node)
        {
            try
            {
                ICQWrapper icqw;
                ICQResult icqRes = new ICQResult();

                if ((icqw = Program.ICQ_GetWrapper()) == null)
                {
                    throw new Exception("Processo non inizializzato !");
                }

                if (string.IsNullOrEmpty(node))
                {
                    node = "*";
                }

                ICQLicenseComune icqlc = new ICQLicenseComune();
                icqlc.codiceistat = "AA00F5";
                icqlc.nome = node;
                icqRes.configs_Counties.Add(icqlc);

                if (icqw.SetConfig(ref icqRes) != 0)
                {
                    throw new Exception("Processo durante l'operazione !");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends two entries: a fixed pair, and the expiry formatted as four-digit year, month and
        /// day without separators in the name. A null expiry is replaced by a fixed far-future
        /// default.
        /// </summary>
        internal static void PAT_SetExpiration(DateTime? expiration)
        {
            try
            {
                ICQWrapper icqw;
                ICQResult icqRes = new ICQResult();

                if ((icqw = Program.ICQ_GetWrapper()) == null)
                {
                    throw new Exception("Processo non inizializzato !");
                }

                if (expiration == null)
                {
                    expiration = new DateTime(2099, 12, 31);
                }

                ICQLicenseComune icqlc = new ICQLicenseComune();
                icqlc.codiceistat = "AA0012";
                icqlc.nome = "ESS";
                icqRes.configs_Counties.Add(icqlc);

                icqlc = new ICQLicenseComune();
                icqlc.codiceistat = "AA0099";
                icqlc.nome = expiration.Value.ToString("yyyyMMdd");
                icqRes.configs_Counties.Add(icqlc);

                if (icqw.SetConfig(ref icqRes) != 0)
                {
                    throw new Exception("Processo durante l'operazione !");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Restores a published certification from the ICQC_d99_Path folder under patRootDirectory,
        /// only for license types 2 and 16; other types throw. After the plan check, the check log
        /// goes next to the override config, the DB file replaces the report database and the
        /// config file replaces the active override. The DB and config files are each also kept as
        /// a copy with _Originale before the extension. The plan status is then forced to 10.
        /// </summary>
        internal static void PAT_Certification_Import(string patRootDirectory)
        {
            try
            {
                switch (ProgramDefinitions.ICQLicenseType)
                {
                    case 2:
                    case 16:
                        {
                            // Verifica stato configurazione dati principali:
                            // Nessuna configurazione Q.C. attiva
                            PAT_CheckActiveConfigStatus();

                            string certificationPath = Path.Combine(patRootDirectory, ICQCertification.ICQC_d99_Path);

                            string srcPath, dstPath, srcFilePath, dstFilePath, dbFilePath, overrideConfigPath, ovrFilePath, dbFileDir;
                            string fileName;

                            // Under these license types this path includes the plan subfolder,
                            // whose number fields PAT_CheckActiveConfigStatus has just required.
                            string activeFilePath = Program.PAT_GetOverrideConfigFileName();

                            overrideConfigPath = Path.GetDirectoryName(activeFilePath);

                            dbFilePath = DbCheckAndCreate.GetDBFilePath(DBIdentifier.DB_REPORT);
                            dbFileDir = Path.GetDirectoryName(dbFilePath);

                            // Both target folders are created first because File.Copy does not
                            // create folders.
                            if (Directory.Exists(overrideConfigPath) == false)
                                Directory.CreateDirectory(overrideConfigPath);
                            if (Directory.Exists(dbFileDir) == false)
                                Directory.CreateDirectory(dbFileDir);

                            fileName = "d9901010_IQ4RepControllo.log";
                            srcPath = Path.Combine(certificationPath, fileName);
                            dstPath = Path.Combine(overrideConfigPath, fileName);
                            File.Copy(srcPath, dstPath, true);

                            fileName = "d9901020_IQ4DBControllo.sqllite";
                            srcFilePath = Path.Combine(certificationPath, fileName);
                            File.Copy(srcFilePath, dbFilePath, true);

                            // Example: a report database X.sqlite gets the copy X_Originale.sqlite
                            // in the same folder.
                            dstFilePath = Path.GetFileNameWithoutExtension(dbFilePath) + "_Originale" + Path.GetExtension(dbFilePath);
                            dstFilePath = Path.Combine(dbFileDir, dstFilePath);
                            File.Copy(srcFilePath, dstFilePath, true);

                            fileName = "d9901030_IQ4ConfPersonal.config";
                            ovrFilePath = Path.Combine(certificationPath, fileName);
                            File.Copy(ovrFilePath, activeFilePath, true);

                            dstFilePath = Path.GetFileNameWithoutExtension(activeFilePath) + "_Originale" + Path.GetExtension(activeFilePath);
                            dstFilePath = Path.Combine(overrideConfigPath, dstFilePath);
                            File.Copy(ovrFilePath, dstFilePath, true);

                            PAT_SetActiveConfigStatus(10, true);
                        }
                        break;
                    default:
                        throw new Exception("Funzione non disponibile in questa versione del prodotto !");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Publishes the current state as a certification into the ICQC_d99_Path folder. It needs
        /// ICQLicenseCert of at least 2 and writes the verification summary as
        /// d9901010_IQ4RepControllo.log. Only when PAT_Certification_Verify returns 0 does it copy
        /// the report database and the active override config beside the log. Every exception is
        /// rethrown as a plain Exception carrying the message, with a path hint appended only for
        /// failures after verification.
        /// </summary>
        internal static void PAT_Certification_Export(string patRootDirectory)
        {
            int verifyRes = 0;
            List<string> lstVerify = new List<string>();
            string strErr = "";
            string strExpl1 = "";

            try
            {
                if (ProgramDefinitions.ICQLicenseCert < 2)
                {
                    throw new Exception("Per pubblicare la certificazione è richiesta una licenza specifica vincolata sulla postazione !<br><br>Contattare il fornitore dell'applicazione per ulteriori dettagli");
                }

                string certificationPath = Path.Combine(patRootDirectory, ICQCertification.ICQC_d99_Path);
                if (Directory.Exists(certificationPath) == false)
                    Directory.CreateDirectory(certificationPath);

                verifyRes = PAT_Certification_Verify(ref lstVerify);

                string filePath, dbFilePath, overrideConfigPath;
                string fileName;
                fileName = "d9901010_IQ4RepControllo.log";
                filePath = Path.Combine(certificationPath, fileName);
                // The log is written before the result is checked, so a failed verification still
                // leaves its summary in the folder.
                System.IO.File.WriteAllLines(filePath, lstVerify);

                if (verifyRes < 0)
                {
                    throw new Exception("La certificazione non è stata completata !");
                }
                else if (verifyRes > 0)
                {
                    throw new Exception("La certificazione non è valida in quanto si sono verificati degli errore durante l'ultima operazione !");
                }

                // Set only from here on, so only the copy steps below add the path hint.
                strExpl1 = "<br><br>Verificare correttezza del percorso specificato !";

                dbFilePath = DbCheckAndCreate.GetDBFilePath(DBIdentifier.DB_REPORT);

                fileName = "d9901020_IQ4DBControllo.sqllite";
                filePath = Path.Combine(certificationPath, fileName);
                File.Copy(dbFilePath, filePath, true);

                overrideConfigPath = Program.PAT_GetOverrideConfigFileName();

                fileName = "d9901030_IQ4ConfPersonal.config";
                filePath = Path.Combine(certificationPath, fileName);
                File.Copy(overrideConfigPath, filePath, true);

            }
            catch (Exception ex)
            {
                strErr = ex.Message;

                if (!string.IsNullOrEmpty(strExpl1))
                {
                    strErr += strExpl1;
                }

                throw new Exception(strErr);
            }
        }

        /// <summary>
        /// Scans every RepGeneric row of the report database and adds one summary line per row:
        /// ERRORID in eight hex digits plus the description, so ERRORID 255 gives '000000FF ...'.
        /// Rows with nonzero SEVERITY are counted as errors, and severity-0 rows set one bit per
        /// import stage. Returns -1 on an exception, or -2 when any of the five stages is missing,
        /// even if errors were counted. Otherwise it returns the error count, so 0 means all stages
        /// were seen with no errors.
        /// </summary>
        internal static int PAT_Certification_Verify(ref List<string> summaryStrings)
        {
            int res = 0;
            long sevMask = 0;

            try
            {

                // Opens the report database, not the main one that holds plans.
                using (SQLiteConnection dica = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
                {
                    RepGenericDao repGenDao = new RepGenericDao(dica);
                    List<RepGeneric> roots = repGenDao.GetByWhere(null);
                    string tmpStr;
                    foreach (RepGeneric one in roots)
                    {
                        tmpStr = one.ERRORID.ToString("X8") + " " + one.DESCRIPTION;
                        summaryStrings.Add(tmpStr);

                        // Any nonzero severity counts as one error whatever its value, and such
                        // rows set no stage bit.
                        if (one.SEVERITY != 0)
                        {
                            res++;
                        }
                        else
                        {
                            // Only the bits selected by STATUS_IMPORT_MASK choose the stage.
                            long errLow = (one.ERRORID & ICQCertification.STATUS_IMPORT_MASK);
                            switch (errLow)
                            {
                                case ICQCertification.STATUS_IMPORT_INIT:
                                    sevMask |= 0x00000001;
                                    break;
                                case ICQCertification.STATUS_IMPORT_DLLREV:
                                    sevMask |= 0x00000100;
                                    break;
                                case ICQCertification.STATUS_IMPORT_XMLREV:
                                    sevMask |= 0x00001000;
                                    break;
                                case ICQCertification.STATUS_IMPORT_CHECKSUM:
                                    sevMask |= 0x00010000;
                                    break;
                                case ICQCertification.STATUS_IMPORT_COMPLETED:
                                    sevMask |= 0x10000000;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // All five bits together give 0x10011101, which is 0x1 + 0x100 + 0x1000 +
                    // 0x10000 + 0x10000000. A run lacking COMPLETED stops at 0x00011101 and yields
                    // -2. Repeated stages change nothing because the bits are ORed.
                    if (sevMask != 0x10011101)
                    {
                        res = -2;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, for example while opening the database or reading rows, yields
                // -1. Lines already added to summaryStrings stay there.
                res = -1;
            }
            return res;
        }

        /// <summary>
        /// Throws with a user-facing message when no plan row matches m_activePATConfig, or when
        /// its NUMPROTOCOLLO or NUMARCHIVIO is empty. PAT_GetActiveSubDir_Adv builds the subfolder
        /// name from these two fields and would otherwise fall back to 000 and 0000.
        /// </summary>
        internal static void PAT_CheckActiveConfigStatus()
        {
            string strErr = "";

            try
            {
                using (SQLiteConnection dic = DbCheckAndCreate.GetMainSqlConnection())
                {
                    PATDao mainDao = new PATDao(dic);

                    ICQClient.Domain.PAT pat;
                    int activeConfig = Program.PAT_GetActiveConfig();

                    pat = mainDao.GetByID(activeConfig);
                    if (pat != null)
                    {
                        if (string.IsNullOrEmpty(pat.NUMPROTOCOLLO))
                        {
                            strErr = "'N. Piano' (Numero identificativo del Q.C.) non impostato !";
                            throw new Exception(strErr);
                        }
                        if (string.IsNullOrEmpty(pat.NUMARCHIVIO))
                        {
                            strErr = "Campo 'N. DvD' - (Numero di archivio del supporto) non impostato !";
                            throw new Exception(strErr);
                        }
                    }
                    else
                    {
                        strErr = "Nessuna configurazione Q.C. attiva !";
                        throw new Exception(strErr);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes newStato into the active plan's STATO when it is still 0 or writeAlways is set.
        /// The row is passed to Update whenever it exists, even if STATO was left unchanged, and
        /// nothing happens when no row matches.
        /// </summary>
        internal static void PAT_SetActiveConfigStatus(int newStato, bool writeAlways)
        {
            try
            {
                using (SQLiteConnection dic = DbCheckAndCreate.GetMainSqlConnection())
                {
                    PATDao mainDao = new PATDao(dic);

                    ICQClient.Domain.PAT item;
                    int activeConfig = Program.PAT_GetActiveConfig();

                    item = mainDao.GetByID(activeConfig);
                    if (item != null)
                    {
                        if ((item.STATO == 0) || (writeAlways == true))
                        {
                            item.STATO = newStato;
                        }
                        mainDao.Update(item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the Comune rows of plan IDPAT. It first adds those linked through ComunePAT
        /// rows, in link order, skipping links to unknown ids, then adds those whose own IDPAT
        /// matches. comuniAll and comuniPATAll may be passed in to avoid queries. No duplicates are
        /// removed, so a Comune reached both ways appears twice.
        /// </summary>
        internal static List<ICQClient.Domain.Comune> PAT_GetConfigComuni(long IDPAT, List<ICQClient.Domain.Comune> comuniAll, List<ICQClient.Domain.ComunePAT> comuniPATAll)
        {
            List<ICQClient.Domain.Comune> resList = new List<ICQClient.Domain.Comune>();

            using (SQLiteConnection dic = DbCheckAndCreate.GetMainSqlConnection())
            {
                ICQClient.Domain.Dao.ComuneDao comuneDao;
                ICQClient.Domain.Dao.ComunePATDao comunePATDao;
                if (comuniAll == null)
                {
                    comuneDao = new ICQClient.Domain.Dao.ComuneDao(dic);
                    comuniAll = comuneDao.GetByWhere(null);
                }

                if (comuniPATAll == null)
                {
                    comunePATDao = new ICQClient.Domain.Dao.ComunePATDao(dic);
                    // IDPAT is a long, so the concatenated text holds only digits and an optional
                    // minus sign.
                    string whereText = "IDPAT = " + IDPAT.ToString();
                    comuniPATAll = comunePATDao.GetByWhere(whereText);
                }

                // Filters again by IDPAT, which matters when the caller passed links for every
                // plan.
                List<ICQClient.Domain.ComunePAT> comuniPAT = comuniPATAll.FindAll(cp => cp.IDPAT == IDPAT);

                ICQClient.Domain.Comune theComune;
                foreach (var comPAT in comuniPAT)
                {
                    theComune = comuniAll.Find(c => c.ID == comPAT.IDCOMUNE);
                    if (theComune != null)
                    {
                        resList.Add(theComune);
                    }
                }

                List<ICQClient.Domain.Comune> comuniTmp = comuniAll.FindAll(c => c.IDPAT == IDPAT);

                resList.AddRange(comuniTmp);

            }

            return resList;
        }

        /// <summary>
        /// IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one, so this reports the bitness
        /// of the running process.
        /// </summary>
        internal static bool Is64BitApplication()
        {
            if (IntPtr.Size > 4)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
