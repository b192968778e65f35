/*
 * Drives the server's HTTP endpoints and the ICQWrapper background check end to end, then checks
 * the JSON replies, the report database, the files written and the wrapper's status calls. Each
 * test works through the shared ServerFixture: Send and Get issue the requests, Folder, Summary
 * and BigFolder build the folders to check, and WaitFor waits for a condition. The constructor
 * calls ServerFixture.Reset, and xUnit builds a new instance for every test, so each test starts
 * from that reset state. Collection("Server") groups the class with the other server tests, so
 * xUnit runs them one at a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrideRo;
using BrideRo.Classes;
using Dapper;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>The jobs that run through ICQWrapper and the engine, from the started server.</summary>
    [Collection("Server")]
    public class EngineJobTests
    {
        /// <summary>
        /// Fixture that xUnit passes in through the constructor; its Send and Get carry every
        /// request these tests make to the server.
        /// </summary>
        private readonly ServerFixture m_server;

        public EngineJobTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.Reset();
        }

        /// <summary>
        /// Counts the rows of a report table over a new report-database connection, so the test
        /// sees what the server wrote. The table name is pasted into the SQL text, so it must be a
        /// plain table name.
        /// </summary>
        private static int Count(string table)
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
                return conn.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table);
        }

        [Fact]
        public void LicenseIsRefused()
        {
            // The license endpoint reports no license, and the program-wide license type stays 0.
            JToken res = m_server.Get("api/License");
            Assert.Equal("no_license", (string)res["licensetype"]);
            Assert.Equal(0, ProgramDefinitions.ICQLicenseType);
        }

        [Fact]
        public void ConfigStatusGivesChecksumsRootAndVerificationOfTheLastReport()
        {
            // Builds a folder with one shapefile and a class summary that declares Fiumi present,
            // then runs one check so api/Config has a last report to verify.
            string pat = ServerFixture.Folder("config", "Fiumi.shp");
            ServerFixture.Summary(Path.Combine(pat, "SintesiClassi_C.xls"), ServerFixture.Present("Fiumi"));
            Assert.True((bool)m_server.Send("POST", "api/Fake", new { pat_path = pat })["success"]);

            // api/Config returns both configuration checksums as eight uppercase hex digits, a
            // load date for the override configuration, a default root in the working directory's
            // Archive folder, and zeroed active-plan fields.
            JObject res = m_server.Send("POST", "api/Config", new { pat_path = pat });
            Assert.True((bool)res["success"], (string)res["message"]);
            Assert.Matches("^[0-9A-F]{8}$", (string)res["configBaseID"]);
            Assert.Matches("^[0-9A-F]{8}$", (string)res["configOvrID"]);
            Assert.NotEqual("Non caricata", (string)res["configOvrDate"]);
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "Archive"), (string)res["defaultPATRoot"]);
            Assert.Equal(0, (int)res["activePATConfig"]);
            Assert.Equal(0, (int)res["activePATStatus"]);
            Assert.Equal("", (string)res["activePATName"]);
            // No wrapper is registered once the request has finished.
            Assert.Null(Program.ICQ_GetWrapper());
        }

        [Fact]
        public void CheckOfAFolderRewritesTheReport()
        {
            // Three files, one of them a pdf in a subfolder: the reply counts all three in
            // number_of_files but only two in number_of_files_PAT.
            string pat = ServerFixture.Folder("fake", "Fiumi.shp", "Fiumi.dbf", Path.Combine("sub", "Extra.pdf"));
            // The summary declares both Fiumi and Boschi present, but only Fiumi files exist.
            ServerFixture.Summary(Path.Combine(pat, "SintesiClassi_C.xls"), ServerFixture.Present("Fiumi"), ServerFixture.Present("Boschi"));

            JObject res = m_server.Send("POST", "api/Fake", new { pat_path = pat });
            Assert.True((bool)res["success"], (string)res["message"]);
            Assert.Equal(3, (int)res["number_of_files"]);
            Assert.Equal(2, (int)res["number_of_files_PAT"]);
            Assert.Contains("2 errori", (string)res["message"]);
            // A first check of this folder yields one REPFILE row and six REPGENERIC rows.
            Assert.Equal(1, Count("REPFILE"));
            Assert.Equal(6, Count("REPGENERIC"));

            // A second check of the same folder still leaves one REPFILE row, so the report is
            // rewritten rather than added to.
            Assert.True((bool)m_server.Send("POST", "api/Fake", new { pat_path = pat })["success"]);
            Assert.Equal(1, Count("REPFILE"));

            // A path that does not exist fails with 'non esistente' in the message.
            res = m_server.Send("POST", "api/Fake", new { pat_path = Path.Combine(pat, "nothing") });
            Assert.False((bool)res["success"]);
            Assert.Contains("non esistente", (string)res["message"]);
            // A folder that has files but no SintesiClassi_C.xls fails, and the message names the
            // missing summary file.
            res = m_server.Send("POST", "api/Fake", new { pat_path = Path.Combine(pat, "sub") });
            Assert.False((bool)res["success"]);
            Assert.Contains("SintesiClassi_C.xls", (string)res["message"]);
        }

        /// <summary>
        /// Builds a feature body for the config controllers. The inserts here pass id -1, and the
        /// updates pass the ID read back. Only the ID, the names and mustBePresent vary; every
        /// other field is fixed.
        /// </summary>
        internal static object Feature(long id, string name, bool mustBePresent = false)
        {
            return new
            {
                ID = id, FEATUREID = 7, ORDER = 1, LOCKED = 0, PARENTID = 0, FEATURETYPE = 2, REVISION = 1,
                FEATURENAME = name, FEATURECLASS = "C", FEATUREDESCR = "Classe " + name, TYPEOFBASE = "A", NUMERO = "1",
                NAME = name, NOTE = "", STATUS = 0, MODE_MUSTBEPRESENT = mustBePresent, MODE_OPTIONAL = false, MODE_DONOTIMPORT = false,
                FLAGS_CHECKONLY = false, FLAGS_CANHAVEEXTRAFIELDS = false, FLAGS_OBSOLETE = false, FLAGS_NAMEOUTOFSPECS = false,
                FLAGS_IGNOREFEATURE = false, FLAGS_NOMETADATA = false, FLAGS_NOSUMMARYINFO = false, FLAGS_MUSTBETYPED = false
            };
        }

        /// <summary>
        /// Field body: the name goes into FIELDNAME, and FIELDDESCR is derived from it so each row
        /// can be told apart.
        /// </summary>
        private static object Field(long id, string name)
        {
            return new
            {
                ID = id, FEATUREID = 7, ORDER = 1, LOCKED = 0, FIELDID = 3, FIELDNAME = name, FIELDVALUE = "", FIELDDESCR = "Campo " + name,
                FIELDNOTE = "", FIELDTYPE = 8, FIELDSIZE = 10.5, VALUE_CANBENULL = true, VALUE_CANBEEMPTY = false, VALUE_ALLOWANYSIZE = false,
                TYPE_KEYFIELD = false, MODE_COMBO = true, MODE_FORMULA = false, FLAGS_OPTIONAL = false, FLAGS_MUSTBEINORDER = false, KEYUSERDEFINEDVALUE = 5
            };
        }

        /// <summary>
        /// Domain value body: the name goes into FIELDVALUE while FIELDNAME stays CODICE, so this
        /// controller is filtered and sorted on FIELDVALUE.
        /// </summary>
        private static object Value(long id, string name)
        {
            return new
            {
                ID = id, FEATUREID = 7, ORDER = 1, LOCKED = 0, FIELDID = 3, FIELDNAME = "CODICE", FIELDVALUE = name, FIELDDESCR = "Valore " + name,
                FILTERFIELD = "", FILTERVALUE = "", FLAGS_DEFAULT = true, FLAGS_NOTVALIDFORSELECTION = false, FLAGS_DONOTALLOWSELECTION = false, DOMAIN_SINGLEVALUE = false
            };
        }

        /// <summary>
        /// Typer body: the name goes into NAME and is repeated in NOTE.
        /// </summary>
        private static object Typer(long id, string name)
        {
            return new
            {
                ID = id, FEATUREID = 7, ORDER = 1, LOCKED = 0, REVISION = 1, FIELDTYPEOF1 = "T", FIELDVALUE1 = "1", FIELDTYPEOF2 = "", FIELDVALUE2 = "",
                FIELDTYPEOF3 = "", FIELDVALUE3 = "", FIELDTYPEOF4 = "", FIELDVALUE4 = "", TYPEOF = "X", NUMERO = "1", NAME = name, NOTE = "Tipo " + name
            };
        }

        [Fact]
        public void ConfigurationControllersInsertListUpdateAndDelete()
        {
            // Each entry holds the controller name, the column that stores the name, a description
            // column and the body builder. One loop then runs the same insert, list, update and
            // delete steps against all four controllers.
            var controllers = new List<Tuple<string, string, string, Func<long, string, object>>>
            {
                Tuple.Create("PATCfgFeature", "FEATURENAME", "FEATUREDESCR", (Func<long, string, object>)((id, name) => Feature(id, name))),
                Tuple.Create("PATCfgFeatureField", "FIELDNAME", "FIELDDESCR", (Func<long, string, object>)Field),
                Tuple.Create("PATCfgFeatureFieldValue", "FIELDVALUE", "FIELDDESCR", (Func<long, string, object>)Value),
                Tuple.Create("PATCfgFeatureTyper", "NAME", "NOTE", (Func<long, string, object>)Typer),
            };
            foreach (var c in controllers)
            {
                string api = "api/" + c.Item1;
                // Two rows match the T11 filter and one row, Altro, does not; the result of the
                // third insert is not checked.
                Assert.True((bool)m_server.Send("POST", api, c.Item4(-1, "T11a"))["success"], c.Item1);
                Assert.True((bool)m_server.Send("POST", api, c.Item4(-1, "T11b"))["success"], c.Item1);
                m_server.Send("POST", api, c.Item4(-1, "Altro"));

                // A string filter matches on a substring, so T11 selects T11a and T11b. The sort
                // runs on the same column, descending.
                string filter = Uri.EscapeDataString("[{\"type\":\"string\",\"field\":\"" + c.Item2 + "\",\"value\":\"T11\"}]");
                string sort = Uri.EscapeDataString("[{\"property\":\"" + c.Item2 + "\",\"direction\":\"DESC\"}]");
                // With start=1 and limit=1 the page holds one row, while totalCount still reports
                // both matches, so the count ignores paging.
                JToken list = m_server.Get(api + "?filter=" + filter + "&sort=" + sort + "&start=1&limit=1");
                Assert.Equal(2, (int)list["totalCount"]);
                Assert.Single(list["list"]);
                // A raw where clause selects T11b exactly; its ID is used by the update and delete
                // below.
                JToken b = m_server.Get(api + "?where=" + Uri.EscapeDataString(c.Item2 + " = 'T11b'"))["list"].Single();

                // The update renames T11b to T11c, and the row read back by ID shows the new value
                // in the name column.
                Assert.True((bool)m_server.Send("PUT", api, c.Item4((long)b["ID"], "T11c"))["success"], c.Item1);
                Assert.Equal("T11c", (string)m_server.Get(api + "?where=" + Uri.EscapeDataString("ID = " + b["ID"]))["list"].Single()[c.Item2]);
                Assert.True((bool)m_server.Send("DELETE", api, new { ID = (long)b["ID"] })["success"], c.Item1);
                // After the delete, only T11a still matches the filter.
                Assert.Equal(1, (int)m_server.Get(api + "?filter=" + filter)["totalCount"]);

                // Updating or deleting an ID that does not exist fails, and the message carries
                // that ID.
                JObject error = m_server.Send("PUT", api, c.Item4(999, "T11d"));
                Assert.False((bool)error["success"]);
                Assert.Contains("999", (string)error["message"]);
                error = m_server.Send("DELETE", api, new { ID = 998 });
                Assert.False((bool)error["success"]);
                Assert.Contains("998", (string)error["message"]);
            }
        }

        [Fact]
        public void SavedConfigurationIsListedByANewWrapper()
        {
            // SAVECONFIG writes a feature inserted through the controller into
            // Config/ICQConfig_Ovr.xml, with its name in a featurename attribute.
            Assert.True((bool)m_server.Send("POST", "api/PATCfgFeature", Feature(-1, "T12"))["success"]);
            JObject res = m_server.Send("POST", "api/PatActions", new { task = "SAVECONFIG" });
            Assert.True((bool)res["success"], (string)res["message"]);
            Assert.Contains("featurename=\"T12\"", File.ReadAllText(Path.Combine("Config", "ICQConfig_Ovr.xml")));

            // Posting api/Config with an empty path succeeds and leaves no wrapper registered. The
            // feature is still listed afterwards, so it outlasts the wrapper that saved it.
            Assert.True((bool)m_server.Send("POST", "api/Config", new { pat_path = "" })["success"]);
            Assert.Null(Program.ICQ_GetWrapper());
            Assert.Single(m_server.Get("api/PATCfgFeature?where=" + Uri.EscapeDataString("FEATURENAME = 'T12'"))["list"]);
        }

        [Fact]
        public void LicenseFileHoldsNodeExpiryAndThePlansMunicipalities()
        {
            // Inserts a plan and reads its ID back with GetByWhere(null).Single(), which relies on
            // the reset leaving no other plan. The municipality's ISTAT code is later expected
            // inside the license.
            long idPAT;
            using (SQLiteConnection conn = DbCheckAndCreate.GetMainSqlConnection())
            {
                new PATDao(conn).Insert(new PAT { NOME = "Piano T13" });
                idPAT = new PATDao(conn).GetByWhere(null).Single().ID;
                new ComuneDao(conn).Insert(new Comune { NOME = "Cassola", ISTAT = "024025", IDPAT = idPAT });
            }
            string folder = ServerFixture.Folder("license");

            // The license is written to licensePath with .xml appended. It must contain the node
            // name, the expiry with its dashes removed, and the ISTAT code of the plan's
            // municipality.
            JObject res = m_server.Send("POST", "api/PatActions", new { task = "GENERATELICENSE", idPAT = idPAT, licenseNode = "PC01", licenseExp = "2027-06-30", licensePath = Path.Combine(folder, "lic") });
            Assert.True((bool)res["success"], (string)res["message"]);
            string text = File.ReadAllText(Path.Combine(folder, "lic.xml"));
            Assert.Contains("PC01", text);
            Assert.Contains("20270630", text);
            Assert.Contains("024025", text);

            // A target inside a folder that does not exist fails with the save error message; the
            // expiry is also empty in this call.
            res = m_server.Send("POST", "api/PatActions", new { task = "GENERATELICENSE", idPAT = idPAT, licenseNode = "PC01", licenseExp = "", licensePath = Path.Combine(folder, "none", "lic") });
            Assert.False((bool)res["success"]);
            Assert.Contains("Impossibile salvare il file di licenza", (string)res["message"]);
        }

        [Fact]
        public void AbortStopsARunningCheckAndTheServerKeepsServing()
        {
            // Send blocks until the reply arrives, so the check runs on a pool thread and this
            // thread stays free to abort it.
            string pat = ServerFixture.BigFolder();
            Task<JObject> check = Task.Run(() => m_server.Send("POST", "api/Fake", new { pat_path = pat }));
            // Waits until a wrapper is registered and its status reports counted files, so the
            // abort hits a check that has really started. GetMTStatus returns 0 when it has filled
            // the status.
            Assert.True(ServerFixture.WaitFor(() =>
            {
                ICQWrapper running = Program.ICQ_GetWrapper();
                ICQStatus status = null;
                return running != null && running.GetMTStatus(ref status) == 0 && status.filestotal > 0;
            }));
            // What the console does on '#', ABORT, Esc.
            Program.ICQ_GetWrapper().AbortTestMT();

            // The blocked request returns with 'interrotto' in its message, and a plain GET of
            // api/Config still answers with an array that starts with Config.
            Assert.Contains("interrotto", (string)check.Result["message"]);
            Assert.Equal("Config", (string)m_server.Get("api/Config")[0]);
        }

        [Fact]
        public void BackgroundCheckReportsStatusResultAndStops()
        {
            // Drives the wrapper directly, without HTTP: set the root, load the classes summary,
            // then run the check in the background.
            ICQWrapper wrapper = Program.ICQ_InitWrapper();
            Assert.Equal(0, wrapper.SetPATRootDirectory(ServerFixture.BigFolder()));
            Assert.Equal(0, wrapper.CheckClassesSummary(ServerFixture.BigFolder()));
            ICQResult result = null;
            // Before any background run has started, GetMTResult returns 1.
            Assert.Equal(1, wrapper.GetMTResult(ref result));

            // PerformTestMT returns 0 at once, and the status read right after is not completed. A
            // second start while the first is running returns 155 instead of 0.
            Assert.Equal(0, wrapper.PerformTestMT());
            ICQStatus status = null;
            wrapper.GetMTStatus(ref status);
            Assert.False(status.completed);
            Assert.Equal(155, wrapper.PerformTestMT());
            // Once the run completes, GetMTResult returns 0 with a successful result, and all
            // 60000 PAT files of the big folder were counted.
            Assert.True(ServerFixture.WaitFor(() => wrapper.GetMTStatus(ref status) == 0 && status.completed));
            Assert.Equal(0, wrapper.GetMTResult(ref result));
            Assert.True(result.success);
            Assert.Equal(60000, status.filespat);

            // A second wrapper starts again, waits until files are counted, aborts, and waits for
            // completion. The aborted run ends unsuccessful with fewer than 60000 files counted.
            wrapper = Program.ICQ_InitWrapper();
            wrapper.SetPATRootDirectory(ServerFixture.BigFolder());
            wrapper.CheckClassesSummary(ServerFixture.BigFolder());
            wrapper.PerformTestMT();
            Assert.True(ServerFixture.WaitFor(() => wrapper.GetMTStatus(ref status) == 0 && status.filestotal > 0));
            Assert.Equal(0, wrapper.AbortTestMT());
            Assert.True(ServerFixture.WaitFor(() => wrapper.GetMTStatus(ref status) == 0 && status.completed));
            wrapper.GetMTResult(ref result);
            Assert.False(result.success);
            Assert.True(status.filestotal < 60000);
        }
    }
}
