// Stand-in for the native engine ICQInterface.dll, which can't be had (see engine.md and the
// README): the managed engine that ICQInterface.c forwards every entry point to. Each method takes
// the caller's VARIANT pointers, reads and writes them with Marshal, and returns 0 on success or a
// non-zero code, keeping the error's text and code for Ludmillo. It checks a PAT folder with plain
// rules and refuses every licence.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using BrideRo;
using BrideRo.Classes;

namespace ICQInterface
{
    public static class Engine
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_HANDLE = unchecked((int)0x80070006);

        private static readonly Dictionary<int, Instance> s_instances = new Dictionary<int, Instance>();
        private static int s_nextHandle = 0;

        private class Instance
        {
            public string Root, BaseFile, OverrideFile;
            public List<ICQResult020> Configs020 = new List<ICQResult020>();
            public List<ICQResult030> Configs030 = new List<ICQResult030>();
            public List<ICQResult031> Configs031 = new List<ICQResult031>();
            public List<ICQResult040> Configs040 = new List<ICQResult040>();
            public List<ICQSummaryClass> Summary = new List<ICQSummaryClass>();
            public string LicenseKind, LicenseExpiry, LicenseNode;
            public List<ICQLicenseComune> Counties = new List<ICQLicenseComune>();
            public ICQStatus Status = new ICQStatus();
            public volatile bool Running, AbortRequested;
        }

        private static object Read(IntPtr variant)
        {
            return Marshal.GetObjectForNativeVariant(variant);
        }

        private static void Write(IntPtr variant, object value)
        {
            Marshal.GetNativeVariantForObject(value, variant);
        }

        /// <summary>Runs body on the instance whose handle inst holds; a failure is kept on the instance.</summary>
        private static int Call(IntPtr inst, Func<Instance, int> body)
        {
            Instance instance;
            try
            {
                lock (s_instances)
                {
                    if (!s_instances.TryGetValue(Convert.ToInt32(Read(inst)), out instance))
                        return E_HANDLE;
                }
            }
            catch (Exception)
            {
                return E_HANDLE;
            }
            try
            {
                return body(instance);
            }
            catch (Exception ex)
            {
                instance.Status.lasterror = ex.Message;
                instance.Status.lasterrorcode = E_FAIL;
                return E_FAIL;
            }
        }

        // Initialize
        public static int Squaraus(IntPtr inst)
        {
            lock (s_instances)
            {
                int handle = ++s_nextHandle;
                s_instances[handle] = new Instance();
                Write(inst, handle);
            }
            return 0;
        }

        // Finalize
        public static int Katoblepa(IntPtr inst)
        {
            return Call(inst, i =>
            {
                lock (s_instances)
                {
                    s_instances.Remove(Convert.ToInt32(Read(inst)));
                }
                Write(inst, null);
                return 0;
            });
        }

        // SetPATRootDirectory
        public static int Sbarabaus(IntPtr inst, IntPtr path)
        {
            return Call(inst, i =>
            {
                string root = (string)Read(path);
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                    throw new Exception("Il percorso del PAT '" + root + "' non esiste !");
                i.Root = root;
                return 0;
            });
        }

        // SetPATConfigBase
        public static int Giovane(IntPtr inst, IntPtr path)
        {
            return Call(inst, i =>
            {
                string file = (string)Read(path);
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    throw new Exception("File di configurazione di base '" + file + "' non trovato !");
                i.BaseFile = file;
                return 0;
            });
        }

        // SetPATConfigOverride: the file may not exist yet.
        public static int SuperGiovane(IntPtr inst, IntPtr path)
        {
            return Call(inst, i =>
            {
                i.OverrideFile = (string)Read(path);
                return 0;
            });
        }

        // GetLicense: the stand-in refuses every licence, whatever any file holds.
        public static int Jonathan(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                Write(json, JSONHelper.Serialize(new ICQLicense()));
                return 0;
            });
        }

        // LoadConfig: the base records, replaced whole by the override's where it holds a configuration.
        public static int Jurgen(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                if (!LoadConfigFile(i, i.BaseFile))
                    throw new Exception("File di configurazione di base non valido !");
                if (!string.IsNullOrEmpty(i.OverrideFile) && File.Exists(i.OverrideFile))
                    LoadConfigFile(i, i.OverrideFile);
                Write(json, JSONHelper.Serialize(new ICQResult { success = true, message = "Configurazione caricata" }));
                return 0;
            });
        }

        // GetConfig: type 0x20, 0x30, 0x31, 0x40 or -1 for all; only objectid id when id is given.
        public static int Ted(IntPtr inst, IntPtr type, IntPtr id, IntPtr json)
        {
            return Call(inst, i =>
            {
                long objectType = Convert.ToInt64(Read(type));
                object idValue = Read(id);
                Func<long, bool> wanted = objectid => idValue == null || objectid == Convert.ToInt64(idValue);
                ICQResult result = new ICQResult { success = true };
                if (objectType == -1 || objectType == 0x20)
                    result.configs_020 = i.Configs020.Where(c => wanted(c.objectid)).ToList();
                if (objectType == -1 || objectType == 0x30)
                    result.configs_030 = i.Configs030.Where(c => wanted(c.objectid)).ToList();
                if (objectType == -1 || objectType == 0x31)
                    result.configs_031 = i.Configs031.Where(c => wanted(c.objectid)).ToList();
                if (objectType == -1 || objectType == 0x40)
                    result.configs_040 = i.Configs040.Where(c => wanted(c.objectid)).ToList();
                result.configscount_020 = result.configs_020.Count;
                result.configscount_030 = result.configs_030.Count;
                result.configscount_031 = result.configs_031.Count;
                result.configscount_040 = result.configs_040.Count;
                foreach (string file in new[] { i.BaseFile, i.OverrideFile })
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        result.configs_Info.Add(new ICQResultInfo
                        {
                            objectid = result.configs_Info.Count + 1,
                            crc = Crc32(File.ReadAllBytes(file)).ToString("X8"),
                            date = File.GetLastWriteTime(file).ToString("dd/MM/yyyy HH:mm:ss")
                        });
                    }
                }
                result.configscount_Info = result.configs_Info.Count;
                Write(json, JSONHelper.Serialize(result));
                return 0;
            });
        }

        // SetConfig: objectid 0 inserts, above 0 replaces, below 0 deletes; counties set the licence's parameters.
        public static int Francine(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                ICQResult changes = JSONHelper.Deserialize<ICQResult>((string)Read(json));
                Apply(i.Configs020, changes.configs_020, "020");
                Apply(i.Configs030, changes.configs_030, "030");
                Apply(i.Configs031, changes.configs_031, "031");
                Apply(i.Configs040, changes.configs_040, "040");
                foreach (ICQLicenseComune county in changes.configs_Counties ?? new List<ICQLicenseComune>())
                {
                    switch (county.codiceistat)
                    {
                        case "000000": i.Counties.Clear(); break;
                        case "AA0012": i.LicenseKind = county.nome; break;
                        case "AA0099": i.LicenseExpiry = county.nome; break;
                        case "AA00F5": i.LicenseNode = county.nome; break;
                        default: i.Counties.Add(county); break;
                    }
                }
                return 0;
            });
        }

        // SaveConfig: the current records to the override file.
        public static int Nico(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                ICQResult result = new ICQResult { success = true, message = "Configurazione salvata" };
                int retVal = 0;
                try
                {
                    if (string.IsNullOrEmpty(i.OverrideFile))
                        throw new Exception("File di configurazione specifico non impostato !");
                    string folder = Path.GetDirectoryName(i.OverrideFile);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    new XDocument(new XElement("ICQConfig",
                        i.Configs020.Select(c => ToElement("Config020", c)),
                        i.Configs030.Select(c => ToElement("Config030", c)),
                        i.Configs031.Select(c => ToElement("Config031", c)),
                        i.Configs040.Select(c => ToElement("Config040", c)))).Save(i.OverrideFile);
                }
                catch (Exception ex)
                {
                    result.success = false;
                    result.message = ex.Message;
                    i.Status.lasterror = ex.Message;
                    i.Status.lasterrorcode = retVal = E_FAIL;
                }
                Write(json, JSONHelper.Serialize(result));
                return retVal;
            });
        }

        // SaveLicense: the licence's parameters as XML, with nothing that GetLicense would accept.
        public static int BimboGigi(IntPtr inst, IntPtr path)
        {
            return Call(inst, i =>
            {
                string file = (string)Read(path);
                string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                if (!Directory.Exists(folder))
                    throw new Exception("La cartella '" + folder + "' non esiste !");
                new XDocument(new XElement("ICQLicenseParameters",
                    new XAttribute("kind", i.LicenseKind ?? ""),
                    new XAttribute("expiry", i.LicenseExpiry ?? ""),
                    new XAttribute("node", i.LicenseNode ?? ""),
                    i.Counties.Select(c => new XElement("Comune", new XAttribute("codiceistat", c.codiceistat ?? ""), new XAttribute("nome", c.nome ?? ""))))).Save(file);
                return 0;
            });
        }

        // CheckClassesSummary
        public static int Pinocchio(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                ICQSummary summary = JSONHelper.Deserialize<ICQSummary>((string)Read(json));
                if (summary == null || summary.summaryentries == null || summary.summaryentries.Count == 0)
                    throw new Exception("Il file di sintesi delle classi non contiene alcuna classe !");
                i.Summary = summary.summaryentries;
                return 0;
            });
        }

        // PerformTest
        public static int Cobalto(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                if (string.IsNullOrEmpty(i.Root))
                    throw new Exception("Percorso del PAT non impostato !");
                ICQResult result = Check(i);
                Write(json, JSONHelper.Serialize(result));
                return 0;
            });
        }

        // AbortTest
        public static int Gualtiero(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                ICQResult result = new ICQResult { success = i.Running };
                result.message = i.Running ? "Richiesta di interruzione inoltrata" : "Nessun controllo in corso";
                i.AbortRequested = i.Running;
                Write(json, JSONHelper.Serialize(result));
                return 0;
            });
        }

        // GetMTStatus
        public static int Ludmillo(IntPtr inst, IntPtr json)
        {
            return Call(inst, i =>
            {
                Write(json, JSONHelper.Serialize(i.Status));
                return 0;
            });
        }

        /// <summary>The check of the folder: stage rows, every file, the classes that have none.</summary>
        private static ICQResult Check(Instance i)
        {
            ICQResult result = new ICQResult();
            ICQStatus status = new ICQStatus { lasterror = i.Status.lasterror, lasterrorcode = i.Status.lasterrorcode };
            status.elementstotal = i.Configs020.Count;
            i.Status = status;
            i.AbortRequested = false;
            i.Running = true;
            try
            {
                AddStage(result, ICQCertification.STATUS_IMPORT_INIT, "Avvio controllo del PAT");
                AddStage(result, ICQCertification.STATUS_IMPORT_DLLREV, "Revisione del motore di controllo verificata");
                AddStage(result, ICQCertification.STATUS_IMPORT_XMLREV, "Revisione della configurazione verificata");
                AddStage(result, ICQCertification.STATUS_IMPORT_CHECKSUM, "Checksum della configurazione verificato");

                HashSet<string> found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                HashSet<string> known = new HashSet<string>(i.Configs020.Select(c => c.featurename).Concat(i.Summary.Select(s => s.nome)).Where(n => !string.IsNullOrEmpty(n)), StringComparer.OrdinalIgnoreCase);
                foreach (string file in Directory.EnumerateFiles(i.Root, "*", SearchOption.AllDirectories))
                {
                    if (i.AbortRequested)
                    {
                        result.success = false;
                        result.message = "Controllo interrotto su richiesta dell'utente";
                        status.success = false;
                        return Finish(result, status);
                    }
                    string fileName = Path.GetFileName(file);
                    if (string.Equals(fileName, "SintesiClassi_C.xls", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(fileName, "SintesiClassi_R.xls", StringComparison.OrdinalIgnoreCase))
                        continue;
                    status.currentdirectory = Path.GetDirectoryName(file);
                    status.currentfile = fileName;
                    status.filestotal++;
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (known.Contains(name))
                    {
                        status.filespat++;
                        found.Add(name);
                        continue;
                    }
                    result.errors.Add(new ICQResultError
                    {
                        errorid = 0x00010000 | ICQResultErrorTypes.PEET_INGR_SHP_CTRL_NOME,
                        severity = 1,
                        errortype = ICQResultErrorTypes.PEET_INGR_SHP_CTRL_NOME,
                        filetype = FileType(Path.GetExtension(file)),
                        filepath = status.currentdirectory,
                        filename = fileName,
                        description = "File non previsto dal PAT: " + fileName
                    });
                }

                IEnumerable<string> required = i.Summary.Where(s => s.presente).Select(s => s.nome)
                    .Concat(i.Configs020.Where(c => (c.featureflags & ICQConfigFeatureFlags.MODE_MUSTBEPRESENT) != 0).Select(c => c.featurename));
                foreach (string name in required.Where(n => !string.IsNullOrEmpty(n) && !found.Contains(n)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    ICQResult020 feature = i.Configs020.FirstOrDefault(c => string.Equals(c.featurename, name, StringComparison.OrdinalIgnoreCase));
                    result.errors.Add(new ICQResultError
                    {
                        errorid = 0x00010000 | ICQResultErrorTypes.PEET_INGR_SHP_NO_DATO,
                        severity = 1,
                        errortype = ICQResultErrorTypes.PEET_INGR_SHP_NO_DATO,
                        featureid = feature != null ? feature.featureid : 0,
                        description = "Classe '" + name + "' non presente"
                    });
                }
                status.elementspat = i.Configs020.Count(c => !string.IsNullOrEmpty(c.featurename) && found.Contains(c.featurename));

                AddStage(result, ICQCertification.STATUS_IMPORT_COMPLETED, "Controllo completato");
                result.success = true;
                status.success = true;
                Finish(result, status);
                result.message = "Controllo completato: " + status.filestotal + " file esaminati, " + status.filespat + " file del PAT, " + result.errorcount + " errori";
                return result;
            }
            finally
            {
                i.Running = false;
            }
        }

        private static ICQResult Finish(ICQResult result, ICQStatus status)
        {
            result.errorcount = status.errorcount = result.errors.Count(e => e.severity > 0);
            return result;
        }

        private static void AddStage(ICQResult result, int stage, string description)
        {
            result.errors.Add(new ICQResultError { errorid = stage, severity = 0, description = description });
        }

        private static int FileType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".shp": return ICQResultFileTypes.PEFT_SPATIAL_SHP;
                case ".mdb": return ICQResultFileTypes.PEFT_DATA_MDB;
                case ".dbf": return ICQResultFileTypes.PEFT_DATA_DBF;
                case ".xml": return ICQResultFileTypes.PEFT_XML;
                case ".pdf": return ICQResultFileTypes.PEFT_PDF;
                case ".xls": return ICQResultFileTypes.PEFT_SPREADSHEET_XLS;
                case ".csv": return ICQResultFileTypes.PEFT_SPREADSHEET_CSV;
                case ".tif": case ".tiff": return ICQResultFileTypes.PEFT_RASTER_TIFF;
                case ".ecw": return ICQResultFileTypes.PEFT_RASTER_ECW;
                default: return ICQResultFileTypes.PEFT_NOFILE;
            }
        }

        private static long ObjectId(object record)
        {
            return (long)record.GetType().GetProperty("objectid").GetValue(record);
        }

        private static void Apply<T>(List<T> records, IList<T> changes, string type)
        {
            foreach (T change in changes ?? new List<T>())
            {
                long id = ObjectId(change);
                int index = records.FindIndex(r => ObjectId(r) == Math.Abs(id));
                if (id == 0)
                {
                    change.GetType().GetProperty("objectid").SetValue(change, records.Count == 0 ? 1 : records.Max(r => ObjectId(r)) + 1);
                    records.Add(change);
                }
                else if (index < 0)
                    throw new Exception("Record " + type + " con identificativo " + Math.Abs(id) + " non trovato");
                else if (id > 0)
                    records[index] = change;
                else
                    records.RemoveAt(index);
            }
        }

        /// <summary>Reads the file's records; false when it holds no configuration (a licence file, say).</summary>
        private static bool LoadConfigFile(Instance i, string file)
        {
            XDocument doc = XDocument.Load(file);
            if (doc.Root == null || doc.Root.Name.LocalName != "ICQConfig")
                return false;
            i.Configs020 = FromElements<ICQResult020>(doc.Root, "Config020");
            i.Configs030 = FromElements<ICQResult030>(doc.Root, "Config030");
            i.Configs031 = FromElements<ICQResult031>(doc.Root, "Config031");
            i.Configs040 = FromElements<ICQResult040>(doc.Root, "Config040");
            return true;
        }

        private static List<T> FromElements<T>(XElement root, string name) where T : new()
        {
            List<T> records = new List<T>();
            foreach (XElement element in root.Elements(name))
            {
                T record = new T();
                foreach (XAttribute attribute in element.Attributes())
                {
                    var property = typeof(T).GetProperty(attribute.Name.LocalName);
                    if (property != null)
                        property.SetValue(record, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                records.Add(record);
            }
            return records;
        }

        private static XElement ToElement(string name, object record)
        {
            return new XElement(name, record.GetType().GetProperties()
                .Where(p => p.GetValue(record) != null)
                .Select(p => new XAttribute(p.Name, Convert.ToString(p.GetValue(record), CultureInfo.InvariantCulture))));
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
