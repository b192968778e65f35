using System;
using System.Collections.Generic;

namespace BrideRo.Classes
{
    public class ICQCertification
    {
        // ICqualita Client Folder
        public const string   ICQC_d99_Path                             = "d_RelazioniElaborati\\d99_IQ4Client";			
        // Modulo di Controllo Registri
        // d9901010 - Cartella di Esportazione Controlli
        public const string   ICQC_d99_REP                              = "d9901010_IQ4RepControllo";
        // d9901020 - Cartella di Importazione Controlli
        public const string   ICQC_d99_DB                               = "d9901020_IQ4DBControllo";
        // d9901030 - Cartella di Esportazione Configurazioni
        public const string   ICQC_d99_CFG                                  = "d9901030_IQ4ConfPersonal";

        // Status di import di un registro
        public const int         STATUS_IMPORT_MASK                             = 0x0000FFFF;
        /// <summary>
        /// Import status values all lie inside STATUS_IMPORT_MASK (the low 16 bits). The stage
        /// values after INIT are each INIT plus a single bit: 0x10, 0x20, 0x40 or 0x80.
        /// </summary>
        public const int         STATUS_IMPORT_INIT                             = 0x0000F200;

        public const int         STATUS_IMPORT_DLLREV                           = 0x0000F210;
        public const int         STATUS_IMPORT_XMLREV                           = 0x0000F220;

        public const int         STATUS_IMPORT_CHECKSUM                         = 0x0000F240;

        public const int         STATUS_IMPORT_COMPLETED                        = 0x0000F280;
    }

    public class ICQConfigFeatureType
    {
        public const int         SHAPE_LINE                                     = 1;        //!< two dimension segment
        public const int         SHAPE_AREA                                     = 2;        //!< two dimension area
        public const int         SHAPE_POINT                                    = 10;        //!< 3d point
        public const int         SHAPE_TEXT                                     = 5;        //!< three dimension text
        public const int         FOLDER_POINT                                   = 50;        //!< point like vector
        public const int         FOLDER_LINE                                    = 51;        //!< line like vector
        public const int         FOLDER_AREA                                    = 52;        //!< area like vector
        public const int         FOLDER_SHAPE                                   = 59;        //!< shape like vector dos styled
        public const int         FOLDER_GENERIC                                 = 70;        //!< generic file
        public const int         FOLDER_RASTER                                  = 71;        //!< raster file
        public const int         FOLDER_SPREEDSHEET                             = 72;        //!< spreedsheet file
        public const int         FOLDER_PDF_DOC                                 = 74;        //!< generic file in pdf format
        public const int         FOLDER_PDF                                     = 75;        //!< pdf document to be sended
        public const int         FOLDER_DOC                                     = 76;        //!< ms word documemt
        /// <summary>
        /// ParseErrors preloads only classes whose type is below UNKNOWN, so UNKNOWN, IGNORE and
        /// the SPECIAL_ values (910 and above) never get a zero-error row.
        /// </summary>
        public const int         UNKNOWN                                        = 98;
        public const int         IGNORE                                         = 99;
        public const int         SPECIAL_MAPID                                  = 910;        //!< mapid has special condition to test
        public const int         SPECIAL_CONNECTIONID                           = 916;        //!< has file connection
        public const int         SPECIAL_METADATAVALIDATION                     = 921;        //!< the metadata validation
    }

    /// <summary>
    /// These are bit flags and may be combined. ParseErrors leaves out classes that have
    /// MODE_DONOTIMPORT or FLAGS_IGNOREFEATURE set.
    /// </summary>
    public class ICQConfigFeatureFlags
    {
        public const int         MODE_MUSTBEPRESENT                             = 0x00000001;        //!< the class must be present in the registry
        public const int         MODE_OPTIONAL                                  = 0x00000002;        //!< the class is optional
        public const int         MODE_DONOTIMPORT                               = 0x00000004;        //!< the class mustn't be imported
        public const int         MODE_CHECKONLY                                 = 0x00000008;        //!< the class must be present in the registry but mustn't be imported
        public const int         FLAGS_CANHAVEEXTRAFIELDS                       = 0x00000020;        //!< the class can have extra fields
        public const int         FLAGS_NAMEOUTOFSPECS                           = 0x00000040;        //!< the name is accordid to specification but out of list
        public const int         FLAGS_OBSOLETE                                 = 0x00000080;        //!< obsolote, skip checkings
        public const int         FLAGS_IGNOREFEATURE                            = 0x00001000;        //!< internal, ignore feature during import
        public const int         FLAGS_NOMETADATA                               = 0x00002000;        //!< internal, do not check metadata
        public const int         FLAGS_NOSUMMARYINFO                            = 0x00004000;        //!< internal, do not write to summary info
        public const int         FLAGS_MUSTBETYPED                              = 0x00010000;        //!< internal, user defined features, mustn't be ignored
        public const int         FLAGS_OUTOFSPECS                               = 0x10000000;        //!< out of specification classes, internal when loading registry
        public const int         FLAGS_DUMMY                                    = 0x20000000;        //!< the class is a dummy on for testing pourpose
        public const int         CONNECTIONDEFAULT                              = 0x00000000;        //!< default connection for features
    }

    public class ICQConfigFieldTypes
    {
        public const int         FT_I4                                          = 3;        // I4 Field Type
        public const int         FT_R8                                          = 5;        // R8 Field Type
        public const int         FT_DATE                                        = 7;        // Date Field Type
        public const int         FT_BSTR                                        = 8;        // BSTR Field Type
        public const int         FT_BOOL                                        = 11;        // Bool field type
        public const int         FT_DECIMAL                                     = 14;        // Decimal field type
    }

    public class ICQConfigFieldFlags
    {
        public const int         NORMAL                                         = 0x00000000;
        public const int         VALUE_CANBENULL                                = 0x00000001;        //!< if the field is null value is marked as -9999 for I4 and R8 or 1901-01-01 for dates
        public const int         VALUE_CANBEEMPTY                               = 0x00000002;        //!< if the field is empty string is considered valid value (for strings)
        public const int         VALUE_ALLOWANYSIZE                             = 0x00000004;        //!< read tutto con check per fissare la misura
        public const int         FLAGS_MUSTBEINORDER                            = 0x00000010;
        public const int         TYPE_NORMAL                                    = 0x00000080;        //!< the field is normal
        public const int         TYPE_KEYFIELD                                  = 0x00000100;        //!< the field is a key field (read only) is not importable
        public const int         MODE_COMBO                                     = 0x00000400;        //!< the field usually is a combo
        public const int         MODE_FORMULA                                   = 0x00000800;        //!< the field value can be calculed
        public const int         FLAGS_OPTIONAL                                 = 0x00010000;        //!< the value is optional (important for shapefiles)
        public const int         KEY_USERDEFINED1                               = 0x00100000;        //!< la prima chiave definita dall'utente
        public const int         KEY_USERDEFINED2                               = 0x00200000;        //!< la seconda chiave definita dall'utente
        public const int         KEY_USERDEFINED4                               = 0x00400000;        //!< la terza chiave definita dall'utente
        public const int         KEY_USERDEFINED8                               = 0x00800000;        //!< la quarta chiave definita dall'utente
    }

    public class ICQConfigValueFlags
    {
        public const int         NORMAL                                         = 0x00000000;
        public const int         DEFAULT                                        = 0x00000001;        //!< the value is the default one (there can be one and only one by definition of the field value)
        public const int         NOTVALIDFORSELECTION                           = 0x00000010;        //!< the value is technical so is not valid for selection
        public const int         DONOTALLOWSELECTION                            = 0x00000020;        //!< the value is technical so is not valid for selection
        public const int         DOMAIN_SINGLEVALUE                             = 0x00000100;        //!< the value can be used only as string (used for single value domains)
    }

    public class ICQSummaryClass
    {
        public virtual long riga { get; set; }
        public virtual string nome { get; set; }
        public virtual string gruppo { get; set; }
        public virtual string matrice { get; set; }
        public virtual string tema { get; set; }
        public virtual string descrizione { get; set; }
        public virtual string tipodato { get; set; }
        public virtual string fonte { get; set; }
        public virtual bool presente { get; set; }
        public virtual bool presenteac { get; set; }
        public virtual bool utilizzato { get; set; }
    }

    public class ICQSummary
    {
        public List<ICQSummaryClass> summaryentries;
        public long entriescount;        //!< numero di righe caricate

        /// <summary>
        /// The list starts empty and entriescount starts at zero. Nothing here keeps entriescount
        /// in step with the list.
        /// </summary>
        public ICQSummary()
        {
            summaryentries = new List<ICQSummaryClass>();
            entriescount = 0;
        }
    }

    /// <summary>
    /// The licence types are single bits, so they can be combined with OR. NOLICENSE is zero,
    /// meaning no bit is set.
    /// </summary>
    public class ICQLicenseTypes {
        public const int IQLT_NOLICENSE                = 0;                 //!< nessuna licenza
        public const int IQLT_ESSENTIALS               = 1<<0;              //!< tipo licenza essential
        public const int IQLT_ADVANTAGE                = 1<<1;              //!< tipo licenza advantage
        public const int IQLT_INTERNAL                 = 1<<4;              //!< tipo licenza internal
    }

    public class ICQLicenseComune
    {
        public virtual string nome { get; set; }           //!< nome comune
        public virtual string codiceistat { get; set; }    //!< codice istat comune
    };

    public class ICQLicense {
        public IList<ICQLicenseComune> licensedCounties;        //!< tutti i comuni autorizzati
        public int licenseType { get; set; }                   //!< licenza essential o advantage
        public int licenseCert { get; set; }                   //!< archivi certificati o no
        public bool licenseExpired { get; set; }                  //!< scaduta

        /// <summary>
        /// A new licence starts with no licence type, no municipalities and marked as expired,
        /// until it is filled in.
        /// </summary>
        public ICQLicense()
        {
            licensedCounties = new List<ICQLicenseComune>();

            licenseType = ICQLicenseTypes.IQLT_NOLICENSE;
            licenseExpired = true;
        }
    };

    /// <summary>
    /// Municipal ISTAT code errors that ICQResult_ErrorToClassInfo and ICQResult_ErrorToFieldInfo
    /// drop for classes whose competenza is not "COM". They are compared against errorid after it
    /// is cast to uint.
    /// </summary>
    public class ICQParserErrorsToSkip
    {
        public const uint ERRC_GENERAL_NOISTATCODE = 0xE598F002;   //!< codice ISTAT non specificato nel file .ini di un comune per il quale è richiesta la compilazione obbligatoria del campo ISTAT
        public const uint ERRC_GENERAL_INVALIDISTATCODE = 0xE598F003;   //!< codice ISTAT nel file .ini di un comune errato
        public const uint ERRC_GENERAL_ISTATCODENOTINLIST = 0xE598F100;   //!< codice ISTAT nel file .ini di un comune non è presente nella lista di tutti comuni che offrono i dati
    }

    /// <summary>
    /// Turns a checker result into four in-memory reports: generic errors, one row per file, one
    /// row per class and one row per field and record. The Report_Get methods return the live
    /// lists, not copies.
    /// </summary>
    public class ICQParser
    {
        #region Report binrary data

	        // long is one of 
	        // errors and warnings counting 
	        // class and or filed that contain many errors

	        // Abbiamo tre tipi di errori :
	        // 1) Errori generici
	        // 2) File con errori del filetype 211|212|213
	        // 3) Dove sono anche segnalati classi e campi
	        // per ogni file prendiamo le informazioni dalla ICQConfig
	        // inoltre manteniamo un solo report per file o classe

	        // le informazioni restituite da ParseErrors
	        // sono memorizzate nelle liste interne
	        // Il client può ottenere queste informazioni chiamando le funzioni:
	        // Report_GetGeneric
	        // Report_GetFiles
	        // Report_GetClasses
	        // Report_GetClassFields

        #endregion

        #region protegects

        protected List<ICQReport_Generic>   m_reportGeneric;
        protected List<ICQReport_File>      m_reportFiles;
        protected List<ICQReport_Class>     m_reportClasses;
        protected List<ICQReport_ClassField> m_reportClassFields;

        #endregion

        #region constractors

        public ICQParser()
        {
	        m_reportGeneric = new List<ICQReport_Generic>();
	        m_reportFiles = new List<ICQReport_File>();
	        m_reportClasses = new List<ICQReport_Class>();
	        m_reportClassFields = new List<ICQReport_ClassField>();
        }

        #endregion

        #region public

        /// <summary>
        /// Rebuilds all four report lists from scratch on every call, so reports from a previous
        /// call are dropped. The config's configs_020 and the result's errors are copied into new
        /// lists first; if either collection is null the List constructor throws.
        /// </summary>
        public void ParseErrors(ICQResult icqConfig, ICQResult icqResult) {
	        List<ICQResult020> schemas = null;
	        List<ICQResultError> errors = null;

	        // Every error lookup below searches this schema list by featureid with Find, so only
	        // the first schema with a given featureid is ever used.
	        schemas = new List<ICQResult020>(icqConfig.configs_020);
	        errors = new List<ICQResultError>(icqResult.errors);

	        // New lists are assigned rather than cleared, so a list a client got from an earlier
	        // Report_Get call keeps its old contents.
	        m_reportGeneric = new List<ICQReport_Generic>();
	        m_reportFiles = new List<ICQReport_File>();
	        m_reportClasses = new List<ICQReport_Class>();
	        m_reportClassFields = new List<ICQReport_ClassField>();

	        // putting classes to report
	        foreach (ICQResult020 f in schemas) {
		        // Only configured classes with a feature type below UNKNOWN (98) that are neither
		        // MODE_DONOTIMPORT nor FLAGS_IGNOREFEATURE get a zero-error row up front, so
		        // classes with no errors still appear in the class report. This loop must run
		        // before the error loop, because ICQResult_ConfigToClassInfo resets description
		        // and errorsCount to zero.
		        if (f.featuretype < ICQConfigFeatureType.UNKNOWN && ((f.featureflags & (ICQConfigFeatureFlags.MODE_DONOTIMPORT | ICQConfigFeatureFlags.FLAGS_IGNOREFEATURE)) == 0)) {
			        ICQResult_ConfigToClassInfo(f, ref m_reportClasses);
		        }
	        }

	        // pupulating reports
	        foreach (ICQResultError e in errors) {

		        // this is file related error, gives file info and maybe class
		        if (String.IsNullOrEmpty(e.filepath) == false || String.IsNullOrEmpty(e.filename) == false) {

			        // A file error is always counted in the file report; it reaches the class
			        // report only when it names a feature, and never reaches the field report,
			        // even when it carries a field name.
			        ICQResult_ErrorToFileInfo(e, schemas, ref m_reportFiles);
			        if (e.featureid > 0) {
				        ICQResult_ErrorToClassInfo(e, schemas, ref m_reportClasses);
			        }
			
		        } else {

			        // this is generic error, class related ?
			        if (e.featureid <= 0) {

				        // generic error
				        ICQResult_ErrorToGeneric(e, ref m_reportGeneric);

			        } else {

				        // class report
				        ICQResult_ErrorToClassInfo(e, schemas, ref m_reportClasses);
			        }

			        // field report
			        if (e.featureid > 0) {
				        // Non-file errors that carry a feature id feed both the class report and
				        // the field report; errors with feature id zero or negative go only to the
				        // generic list.
				        ICQResult_ErrorToFieldInfo(e, schemas, ref m_reportClassFields);
			        }
		        }
	        }
        }

        public List<ICQReport_Generic> Report_GetGeneric() {
	        return m_reportGeneric;
        }

        public List<ICQReport_File> Report_GetFiles () {
	        return m_reportFiles;
        }

        public List<ICQReport_Class> Report_GetClasses() {
	        return m_reportClasses;
        }

        public List<ICQReport_ClassField> Report_GetClassFields() {
	        return m_reportClassFields;
        }
	
        #endregion

        #region private functions
        /// <summary>
        /// Copies the error's fields one to one into a new generic row. Generic errors are never
        /// merged, so each error gets its own row.
        /// </summary>
        protected void ICQResult_ErrorToGeneric(ICQResultError error,
                                                ref List<ICQReport_Generic> reports)
        {
            try
            {
                ICQReport_Generic gen = new ICQReport_Generic();
                gen.facility     = error.facility;
                gen.severity     = error.severity;
                gen.errorID      = error.errorid;
                gen.fileType     = error.filetype;
                gen.errorType    = error.errortype;
                gen.sourceID     = error.sourceid;
                gen.objectType   = error.objecttype;
                gen.objectID     = error.objectid;
                gen.objectNum    = error.objectnum;
                gen.description  = error.description;
                // add generic entry
                reports.Add(gen);

                return;
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the exception's stack trace to this line.
                throw e;
            }
        }

        protected void ICQResult_ErrorToFileInfo(ICQResultError error, 
                                                 List<ICQResult020> classes, 
                                                 ref List<ICQReport_File> reports)
        {
            try
            {
                string filePath = error.filepath;
                if (String.IsNullOrEmpty(filePath) == true)
                    filePath = "--NoPath--";

                string fileName = error.filename;
                if (String.IsNullOrEmpty(fileName) == true)
                    fileName = "--NoName--";

                // find / create file report
                ICQReport_File fileRes = reports.Find(f => f.filePath == filePath && f.fileName == fileName);
                if (fileRes == null)
                {
                    fileRes = new ICQReport_File();
                    fileRes.filePath = filePath;
                    fileRes.fileName = fileName;

                    reports.Add(fileRes);
                }

                // updating feature
                int featureID = error.featureid;
                if (featureID > 0)
                {
                    // The first error with a positive feature id fixes the file's feature. Later
                    // errors with a different feature id are still counted here but do not change
                    // featureID, featureName or competenza.
                    if (fileRes.featureID <= 0)
                    {
                        fileRes.featureID = featureID;

                        // trying to locate corresponding class
                        ICQResult020 classResult = classes.Find(c => c.featureid == featureID);
                        if (classResult != null)
                        {
                            fileRes.featureName = classResult.featurename;
                            fileRes.competenza = classResult.competenza;
                        }
                    }
                }

                // add description
                if (string.IsNullOrEmpty(error.description) == false)
                {
                    if (string.IsNullOrEmpty(fileRes.description) == false)
                    {
                        fileRes.description += " / ";
                        fileRes.description += error.description;
                    }
                    else
                    {
                        fileRes.description += error.description;
                    }
                }

                // errors count
                fileRes.errorsCount = fileRes.errorsCount + 1;

                // detecting error
                switch (error.errortype)
                {
                    default:    // un errore generico deve avere la caratteristica di poter essere un file da consegnare

                        fileRes.error_GENERIC = fileRes.error_GENERIC + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_CTRL_NOME:
                        fileRes.error_CTRL_NOME = fileRes.error_CTRL_NOME + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_CTRL_PATH:
                        fileRes.error_CTRL_PATH = fileRes.error_CTRL_PATH + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_GRP:   // trovato un errore codcarto // IQ_ERROR_CTRL_GRUPPO
                        fileRes.error_ERR_COD_GRP = fileRes.error_ERR_COD_GRP + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_MAT:
                        fileRes.error_ERR_COD_MAT = fileRes.error_ERR_COD_MAT + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_TEMA:
                        fileRes.error_ERR_COD_TEMA = fileRes.error_ERR_COD_TEMA + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_CLASSE:
                        fileRes.error_ERR_COD_CLASSE = fileRes.error_ERR_COD_CLASSE + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_PRIMIT:
                        fileRes.error_ERR_COD_PRIMIT = fileRes.error_ERR_COD_PRIMIT + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_TIPOLOGIA:
                        fileRes.error_ERR_TIPOLOGIA = fileRes.error_ERR_TIPOLOGIA + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_COOR:
                        fileRes.error_NO_COOR = fileRes.error_NO_COOR + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_DATO:
                        fileRes.error_NO_DATO = fileRes.error_NO_DATO + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_METADATO:
                        fileRes.error_NO_METADATO = fileRes.error_NO_METADATO + 1;
                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected void ICQResult_ErrorToClassInfo(ICQResultError error, 
                                                  List<ICQResult020> classes, 
                                                  ref List<ICQReport_Class> reports)
        {
            try
            {
                ICQResult020 classResult = null;
                // With maxError = 3 the description holds at most three error texts, followed by a
                // single "Altri errori ..." marker. The check uses errorsCount before it is
                // incremented: texts are appended while errorsCount is 1 or 2, the marker is
                // appended when it is 3, and later errors add nothing.
                int maxError = 3;
                bool skipError = false;

                // get the feature
                int featureID = error.featureid;
                if (featureID > 0)
                {
                    classResult = classes.Find(c => c.featureid == featureID);
                }

                // vogliamo solo mostrare gli errori di competenza
                //
                // D) Metadati non coerenti con i dati: anche a livello di controllo/avviso E0, si potrebbero filtrare in base alla competenza/lista di comuni sul quale viene importata la CARTA la segnalazione della mancata coerenza dei metadati (cioè se ho metadati per il comune di Catania che non hanno corrispondenza in nessuno shape/entità grafica/cartella vista, non ha senso segnalarlo)

                if (classResult != null
                    && !String.IsNullOrEmpty(classResult.competenza)
                    && String.Compare(classResult.competenza, "COM", true) != 0)
                {
                    // The errorid is cast to uint because the skip codes have the top bit set and
                    // do not fit in an int. For example 0xE598F002 read as an int is negative and
                    // becomes 0xE598F002 again after the cast.
                    uint featureErrorCode = (uint)error.errorid;
                    switch (featureErrorCode)
                    {
                        case ICQParserErrorsToSkip.ERRC_GENERAL_NOISTATCODE:
                        case ICQParserErrorsToSkip.ERRC_GENERAL_INVALIDISTATCODE:
                        case ICQParserErrorsToSkip.ERRC_GENERAL_ISTATCODENOTINLIST:
                            {
                                skipError = true;
                                break;
                            }
                        default:
                            break;
                    }
                }

                // A skipped error neither creates a class row nor increments any count.
                if (skipError)
                    return;

                // look for report
                ICQReport_Class classRes = reports.Find(f => f.featureID == featureID);
                if (classRes == null)
                {
                    // add new
                    classRes = new ICQReport_Class();
                    classRes.featureID = featureID;

                    reports.Add(classRes);
                }

                // The name and competenza are filled only once, while featureName is still empty.
                // A row preloaded from the config keeps the values it got there.
                if (classResult != null && string.IsNullOrEmpty(classRes.featureName))
                {
                    classRes.featureName = classResult.featurename;
                    classRes.competenza = classResult.competenza;
                }


                // read description
                if (string.IsNullOrEmpty(error.description) == false)
                {
                    if (string.IsNullOrEmpty(classRes.description) == false)
                    {
                        // errorsCount counts every error, including those with no description, so
                        // an error with an empty description still uses up one of the three text
                        // slots.
                        if (classRes.errorsCount < maxError)
                        {
                            classRes.description = classRes.description + " / ";
                            classRes.description = classRes.description + error.description;
                        }
                        if (classRes.errorsCount == maxError)
                        {
                            classRes.description = classRes.description + " / ";
                            classRes.description = classRes.description + "Altri errori ...";
                        }

                    }
                    else
                    {
                        // This branch also runs when a row preloaded with "" gets its first
                        // described error, so the first text never starts with a separator.
                        classRes.description = error.description;
                    }

                }

                // The count is incremented after the description step, because that step reads the
                // value from before this error.
                classRes.errorsCount = classRes.errorsCount + 1;

                // detecting error
                switch (error.errortype)
                {
                    default:    // un errore generico deve avere la caratteristica di poter essere un file da consegnare
                        classRes.error_GENERIC = classRes.error_GENERIC + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_CTRL_NOME:
                        classRes.error_CTRL_NOME = classRes.error_CTRL_NOME + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_CTRL_PATH:
                        classRes.error_CTRL_PATH = classRes.error_CTRL_PATH + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_GRP:	   // trovato un errore codcarto // IQ_ERROR_CTRL_GRUPPO
                        classRes.error_ERR_COD_GRP = classRes.error_ERR_COD_GRP + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_MAT:
                        classRes.error_ERR_COD_MAT = classRes.error_ERR_COD_MAT + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_TEMA:
                        classRes.error_ERR_COD_TEMA = classRes.error_ERR_COD_TEMA + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_CLASSE:
                        classRes.error_ERR_COD_CLASSE = classRes.error_ERR_COD_CLASSE + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_COD_PRIMIT:
                        classRes.error_ERR_COD_PRIMIT = classRes.error_ERR_COD_PRIMIT + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_ERR_TIPOLOGIA:
                        classRes.error_ERR_TIPOLOGIA = classRes.error_ERR_TIPOLOGIA + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_COOR:
                        classRes.error_NO_COOR = classRes.error_NO_COOR + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_DATO:
                        classRes.error_NO_DATO = classRes.error_NO_DATO + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_SHP_NO_METADATO:
                        classRes.error_NO_METADATO = classRes.error_NO_METADATO + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_ERR_VALPRED:
                        classRes.error_ERR_VALPRED = classRes.error_ERR_VALPRED + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_ERR_DOM:          // IQ_ERROR_CTRL_DOMINIO / This is here for backward compatibility but is not used anymore
                        classRes.error_ERR_DOM = classRes.error_ERR_DOM + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_NO_FIELD:
                        classRes.error_NO_FIELD = classRes.error_NO_FIELD + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_RR_POSIZIONE:
                        classRes.error_RR_POSIZIONE = classRes.error_RR_POSIZIONE + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_NULL_VALDOM:
                        classRes.error_NULL_VALDOM = classRes.error_NULL_VALDOM + 1;
                        break;
                    // xml import errors
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_00:
                        classRes.error_XML_ERR_00 = classRes.error_XML_ERR_00 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_01:
                        classRes.error_XML_ERR_01 = classRes.error_XML_ERR_01 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_02:
                        classRes.error_XML_ERR_02 = classRes.error_XML_ERR_02 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_03:
                        classRes.error_XML_ERR_03 = classRes.error_XML_ERR_03 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_04:
                        classRes.error_XML_ERR_04 = classRes.error_XML_ERR_04 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_05:
                        classRes.error_XML_ERR_05 = classRes.error_XML_ERR_05 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_06:
                        classRes.error_XML_ERR_06 = classRes.error_XML_ERR_06 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_07:
                        classRes.error_XML_ERR_07 = classRes.error_XML_ERR_07 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_08:
                        classRes.error_XML_ERR_08 = classRes.error_XML_ERR_08 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_XML_ERR_09:
                        classRes.error_XML_ERR_09 = classRes.error_XML_ERR_09 + 1;
                        break;
                    case ICQResultErrorTypes.PEET_CONFIGURATION:
                        classRes.error_CONFIGURATION = classRes.error_CONFIGURATION + 1;
                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        } 

        protected void ICQResult_ErrorToFieldInfo(ICQResultError error, 
                                                    List<ICQResult020> classes, 
                                                    ref List<ICQReport_ClassField> reports)
        {
            try
            {

                ICQResult020 classResult = null;
                // The three-text description limit here works exactly as in
                // ICQResult_ErrorToClassInfo.
                int maxError = 3;
                bool skipError = false;

                int featureID = error.featureid;
                int recordID = error.objectnum;
                string fieldName = error.fieldname;
                // When the error has no field name, it gets a placeholder built from the number of
                // field rows so far, for example "-[4]-" when four rows already exist. Such an
                // error therefore usually creates a new row rather than merging with an earlier
                // one.
                if (String.IsNullOrEmpty(fieldName) == true)
                    fieldName = "-[" + reports.Count + "]-";

                // get the feature
                if (featureID > 0)
                {
                    classResult = classes.Find(c => c.featureid == featureID);
                }

                // vogliamo solo mostrare gli errori di competenza
                //
                // D) Metadati non coerenti con i dati: anche a livello di controllo/avviso E0, si potrebbero filtrare in base alla competenza/lista di comuni sul quale viene importata la CARTA la segnalazione della mancata coerenza dei metadati (cioè se ho metadati per il comune di Catania che non hanno corrispondenza in nessuno shape/entità grafica/cartella vista, non ha senso segnalarlo)

                if (classResult != null
                    && !String.IsNullOrEmpty(classResult.competenza)
                    && String.Compare(classResult.competenza, "COM", true) != 0)
                {
                    uint featureErrorCode = (uint)error.errorid;
                    switch (featureErrorCode)
                    {
                        case ICQParserErrorsToSkip.ERRC_GENERAL_NOISTATCODE:
                        case ICQParserErrorsToSkip.ERRC_GENERAL_INVALIDISTATCODE:
                        case ICQParserErrorsToSkip.ERRC_GENERAL_ISTATCODENOTINLIST:
                            {
                                skipError = true;
                                break;
                            }
                        default:
                            break;
                    }
                }

                if (skipError)
                    return;

                // look for report
                ICQReport_ClassField fieldRes = reports.Find(f => f.featureID == featureID && f.recordID == recordID && f.fieldName == fieldName);
                if (fieldRes == null)
                {
                    // add new
                    fieldRes = new ICQReport_ClassField();
                    fieldRes.featureID = featureID;
                    fieldRes.recordID = recordID;
                    fieldRes.fieldName = fieldName;


                    reports.Add(fieldRes);
                }

                if (classResult != null && string.IsNullOrEmpty(fieldRes.featureName))
                {
                    fieldRes.featureName = classResult.featurename;
                    fieldRes.competenza = classResult.competenza;
                }

                // read description
                if (string.IsNullOrEmpty(error.description) == false)
                {
                    if (string.IsNullOrEmpty(fieldRes.description) == false)
                    {
                        if (fieldRes.errorsCount < maxError)
                        {
                            fieldRes.description = fieldRes.description + " / ";
                            fieldRes.description = fieldRes.description + error.description;
                        }
                        if (fieldRes.errorsCount == maxError)
                        {
                            fieldRes.description = fieldRes.description + " / ";
                            fieldRes.description = fieldRes.description + "Altri errori ...";
                        }
                    }
                    else
                    {
                        fieldRes.description = error.description;
                    }
                }

                fieldRes.errorsCount = fieldRes.errorsCount + 1;

                // detecting error
                switch (error.errortype)
                {
                    default:	// un errore generico deve avere la caratteristica di poter essere un file da consegnare
                        fieldRes.error_GENERIC = fieldRes.error_GENERIC + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_ERR_VALPRED:
                        fieldRes.error_ERR_VALPRED = fieldRes.error_ERR_VALPRED + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_ERR_DOM:		   // IQ_ERROR_CTRL_DOMINIO / This is here for backward compatibility but is not used anymore
                        fieldRes.error_ERR_DOM = fieldRes.error_ERR_DOM + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_NO_FIELD:
                        fieldRes.error_NO_FIELD = fieldRes.error_NO_FIELD + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_RR_POSIZIONE:
                        fieldRes.error_RR_POSIZIONE = fieldRes.error_RR_POSIZIONE + 1;
                        break;
                    case ICQResultErrorTypes.PEET_INGR_DBF_NULL_VALDOM:
				        fieldRes.error_NULL_VALDOM = fieldRes.error_NULL_VALDOM + 1;
				        break;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Creates or refreshes a class row from its config entry and resets its description and
        /// count. Calling this after errors have been recorded would wipe their text and count, but
        /// it would leave the per-type counters unchanged.
        /// </summary>
        protected void ICQResult_ConfigToClassInfo(ICQResult020 feature, 
                                                    ref List<ICQReport_Class> reports)
        {
            try
            {
                int featureID = feature.featureid;

                // look for report
                ICQReport_Class classRes = reports.Find(f => f.featureID == featureID);    
                if (classRes == null)
                {
                    // add new
                    classRes = new ICQReport_Class();
                    classRes.featureID = featureID;

                    reports.Add(classRes);
                }

                // adding feature
                classRes.featureName = feature.featurename;
                classRes.competenza = feature.competenza;

                // error is zero
                classRes.description = "";
                classRes.errorsCount = 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

    }

    public class ICQReport_Generic
    {
        public virtual int errorID { get; set; }      //!< standard ref. for errors
        public virtual int facility { get; set; }     //!< errorFacility
        public virtual int severity { get; set; }     //!< errorSeverity
        public virtual int fileType { get; set; }     //!< errorFileType
        public virtual int errorType { get; set; }    //!< errorType that is the same as errorID (standard ref.)
        public virtual int sourceID { get; set; }     //!< error Number for features and registries... some times errorType an storage id dont refer to anything due an import failure
        public virtual int objectType { get; set; }   //!< thype of object
        public virtual int objectID { get; set; }     //!< id of object
        public virtual int objectNum { get; set; }    //!< some numbre
        public virtual string description { get; set; }       //!< description
    }

    public class ICQReport_File
    {
        public virtual string filePath { get; set; }          //!< optional file path
        public virtual string fileName { get; set; }          //!< optional file name
        public virtual int featureID { get; set; }    //!< optional file refers to a feature type
        public virtual string featureName { get; set; }       //!< optional feature name a human readable (feature must be in registry classes)
        public virtual string description { get; set; }       //!< error description
        public virtual string competenza { get; set; }       //!< competenz

        public virtual int errorsCount { get; set; }  //!< number of errors counted

        // number of errors recorded
        public virtual int error_GENERIC { get; set; }        //!< generic errors (is it true ?)
        public virtual int error_CTRL_NOME { get; set; }    //!< someting wrong in filepath
        public virtual int error_CTRL_PATH { get; set; }    //!< someting wrong in filename
        public virtual int error_ERR_COD_GRP { get; set; }    //!< someting wrong in codcarto
        public virtual int error_ERR_COD_MAT { get; set; }    //!< someting wrong in cod carto
        public virtual int error_ERR_COD_TEMA { get; set; }   //!< someting wrong in cod carto
        public virtual int error_ERR_COD_CLASSE { get; set; } //!< someting wrong in cod carto
        public virtual int error_ERR_COD_PRIMIT { get; set; } //!< someting wrong in cod carto
        public virtual int error_ERR_TIPOLOGIA { get; set; }  //!< shaoefile typed wrong
        public virtual int error_NO_COOR { get; set; }        //!< features with no coordinates found
        public virtual int error_NO_DATO { get; set; }        //!< shapefile not associated to any alphanumeric
        public virtual int error_NO_METADATO { get; set; }    //!< shapefile not associated to any metadata
    }

    public class ICQReport_Class
    {
        public virtual int featureID { get; set; }    //!< feature type id parssed in table header
        public virtual string featureName { get; set; }       //!< feature name a human readable (feature must be in registry classes)
        public virtual string description { get; set; }       //!< error description
        public virtual string competenza { get; set; }       //!< competenza

        public virtual int errorsCount { get; set; }      //!< number of errors descovered

        // numero di errori che si sono verificati ( basta che ce ne sia uno è sufficiente )
        public virtual int error_GENERIC { get; set; }        //!< generic errors (is it true ?)
        public virtual int error_CTRL_NOME { get; set; }    //!< someting wrong in filepath
        public virtual int error_CTRL_PATH { get; set; }    //!< someting wrong in filename
        public virtual int error_ERR_COD_GRP { get; set; }    //!< someting wrong in codcarto
        public virtual int error_ERR_COD_MAT { get; set; }    //!< someting wrong in cod carto
        public virtual int error_ERR_COD_TEMA { get; set; }   //!< someting wrong in cod carto
        public virtual int error_ERR_COD_CLASSE { get; set; } //!< someting wrong in cod carto
        /// <summary>
        /// The XML counters are filled only for error types 64 to 73, and only in the class report.
        /// </summary>
        public virtual int error_ERR_COD_PRIMIT { get; set; } //!< someting wrong in cod carto
        public virtual int error_ERR_TIPOLOGIA { get; set; }  //!< shaoefile typed wrong
        public virtual int error_NO_COOR { get; set; }        //!< features with no coordinates found
        public virtual int error_NO_DATO { get; set; }        //!< shapefile not associated to any alphanumeric
        public virtual int error_NO_METADATO { get; set; }    //!< shapefile not associated to any metadata
        public virtual int error_ERR_VALPRED { get; set; }    //!< field must have default value (not null) but is null
        public virtual int error_ERR_DOM { get; set; }        //!< This is here for backward compatibility but is not used anymore
        public virtual int error_NO_FIELD { get; set; }       //!< mandatory field can not be null
        public virtual int error_RR_POSIZIONE { get; set; }   //!< invalid order in mandatory fields order
        public virtual int error_NULL_VALDOM { get; set; }    //!< field value is not valid according to domain
        public virtual int error_XML_ERR_00 { get; set; }      //!< here are errors orginating from xml parsing
        public virtual int error_XML_ERR_01 { get; set; }
        public virtual int error_XML_ERR_02 { get; set; }
        public virtual int error_XML_ERR_03 { get; set; }
        public virtual int error_XML_ERR_04 { get; set; }
        public virtual int error_XML_ERR_05 { get; set; }
        public virtual int error_XML_ERR_06 { get; set; }
        public virtual int error_XML_ERR_07 { get; set; }
        public virtual int error_XML_ERR_08 { get; set; }
        public virtual int error_XML_ERR_09 { get; set; }
        public virtual int error_CONFIGURATION { get; set; }  //!< skiped municipality
    }

    public class ICQReport_ClassField
    {
        public virtual int featureID { get; set; }            //!< feature type id parssed in table header
        public virtual string featureName { get; set; }       //!< optional feature name a human readable (feature must be in registry classes)
        public virtual int recordID { get; set; }             //!< record id
        public virtual string fieldName { get; set; }         //!< name of field if any

        public virtual string description { get; set; }       //!< error description
        public virtual string competenza { get; set; }       //!< competenza

        public virtual int errorsCount { get; set; }          //!< number of errors descovered

        // numero di errori che si sono verificati ( basta che ce ne sia uno è sufficiente )
        public virtual int error_GENERIC { get; set; }        //!< generic errors (is it true ?)
        public virtual int error_ERR_VALPRED { get; set; }    //!< field must have default value (not null) but is null
        public virtual int error_ERR_DOM { get; set; }        //!< This is here for backward compatibility but is not used anymore
        public virtual int error_NO_FIELD { get; set; }       //!< mandatory field can not be null
        public virtual int error_RR_POSIZIONE { get; set; }   //!< invalid order in mandatory fields order
        public virtual int error_NULL_VALDOM { get; set; }    //!< field value is not valid according to domain
    }

    public class ICQResultError
    {
        //---------BEGIN - open to API mapping - they are internal typed errors
        public virtual int errorid { get; set; }      //!< id univoco di errore
        public virtual int facility { get; set; }     //!< IQFacility
        public virtual int severity { get; set; }     //!< IQSeverity
        public virtual int filetype { get; set; }     //!< IQCortoFileType
        public virtual int errortype { get; set; }    //!< IQErrorType
        public virtual int sourceid { get; set; }     //!< numero di errore per file errori 910 910 ed eventualmente codici separati da cose precedenti
        public virtual int objecttype { get; set; }   //!< aggancio al nuovo modello ppm 
        public virtual int objectid { get; set; }     //!< aggancio al nuovo modello ppm - feature id
        public virtual int objectnum { get; set; }    //!< in caso di errori su una lista di features account per il numero delle features
        //---------END - open to API

        public virtual int featureid { get; set; }    //!< questo miglioa situazioni in cui sourceid non può valere il codice tipologico
        public virtual string fieldname { get; set; }         //!< used when error involve the class
        public virtual string description { get; set; }       //!< description
        public virtual string filepath { get; set; }          //!< always a entire path ? that should be checked
        /// <summary>
        /// ParseErrors treats the error as a file error when either filepath or filename is
        /// non-empty.
        /// </summary>
        public virtual string filename { get; set; }          //!< this can be the storageid or filepath depending on ireserved3   
    }

    public class ICQResultInfo
    {
        public virtual long objectid { get; set; }    //!< id dell'oggetto quando logica di importazione completata loggata
        public virtual string crc { get; set; }               //!< checksumm della sessione di elaborazione
        public virtual string date { get; set; }              //!< data di elaborazione
    }
}
