/*
 * Drives the report grids and the certification tasks through the HTTP server of a shared
 * ServerFixture, then checks the JSON answers and the files and database rows the tasks leave
 * behind. Check builds a plan folder with a summary sheet and runs a check on it through api/Fake;
 * the grids, the plan status and the certification export then read the report that check
 * produced. Action posts a task to api/PatActions, while AddPlan and Stato work on the main
 * database directly to create a plan and read its state. Licence fields set inside a test last
 * only until the next test's constructor resets them.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using Dapper;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>The report grids and the certification jobs, from the started server.</summary>
    [Collection("Server")]
    public class ReportJobTests
    {
        private readonly ServerFixture m_server;

        /// <summary>
        /// xUnit builds a new instance for every test, so the Reset here gives each test the
        /// shipped configuration, no report, no plans and both licence fields at 0.
        /// </summary>
        public ReportJobTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.Reset();
        }

        /// <summary>
        /// Relative to the plan folder; the export tests look here for the certification files, and
        /// the refused export must not create it.
        /// </summary>
        private const string CertificationFolder = "d_RelazioniElaborati/d99_IQ4Client";

        /// <summary>Checks a folder: Fiumi present; with an error, a summary class that has no file.</summary>
        private string Check(string name, bool withError)
        {
            // The plan folder gets Fiumi.shp and Extra.pdf, but only Fiumi and, with an error,
            // Boschi are listed in the summary.
            string pat = ServerFixture.Folder(name, "Fiumi.shp", "Extra.pdf");
            // With withError the summary also lists Boschi as present although no Boschi file
            // exists, and the export test later finds Boschi named in the certification log.
            object[][] rows = withError ? new[] { ServerFixture.Present("Fiumi"), ServerFixture.Present("Boschi") } : new[] { ServerFixture.Present("Fiumi") };
            ServerFixture.Summary(Path.Combine(pat, "SintesiClassi_C.xls"), rows);
            // The check must succeed here, so every later assertion works on a completed report
            // for this folder.
            Assert.True((bool)m_server.Send("POST", "api/Fake", new { pat_path = pat })["success"]);
            return pat;
        }

        private JObject Action(object body)
        {
            return m_server.Send("POST", "api/PatActions", body);
        }

        /// <summary>
        /// Checks that Insert set plan.ID to the row found by name, so names must be unique within
        /// a test; the name is pasted into the WHERE text as it is.
        /// </summary>
        private long AddPlan(string nome, string protocollo, string archivio)
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetMainSqlConnection())
            {
                PAT plan = new PAT { NOME = nome, NUMPROTOCOLLO = protocollo, NUMARCHIVIO = archivio };
                new PATDao(conn).Insert(plan);
                Assert.Equal(new PATDao(conn).GetByWhere("NOME = '" + nome + "'").Single().ID, plan.ID);
                return plan.ID;
            }
        }

        /// <summary>
        /// Opens a new connection each time, so the value read is whatever the last server task
        /// stored.
        /// </summary>
        private static int Stato(long id)
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetMainSqlConnection())
                return new PATDao(conn).GetByID(id).STATO;
        }

        /// <summary>
        /// Adds the feature Strade and saves the configuration before the check, then checks every
        /// report grid in turn for listing, paging, filtering, sorting and Excel export.
        /// </summary>
        [Fact]
        public void ReportGridsListComputeAndExport()
        {
            Assert.True((bool)m_server.Send("POST", "api/PATCfgFeature", EngineJobTests.Feature(-1, "Strade", true))["success"]);
            Assert.True((bool)Action(new { task = "SAVECONFIG" })["success"]);
            Check("grids", true);
            // The filter keeps ID > 0 and the sort is by ID descending. Every ID passes, so the
            // one-row page must report the full totalCount, and its single row must hold the
            // largest ID; with IDs 1, 2 and 3 that is 3.
            string filter = Uri.EscapeDataString("[{\"type\":\"numeric\",\"comparison\":\"gt\",\"field\":\"ID\",\"value\":\"0\"}]");
            string sort = Uri.EscapeDataString("[{\"property\":\"ID\",\"direction\":\"DESC\"}]");
            foreach (string grid in new[] { "PATReportGeneric", "PATReportFile", "PATReportFileEss", "PATReportClass", "PATReportClassEss", "PATReportClassField" })
            {
                JToken all = m_server.Get("api/" + grid);
                Assert.True((bool)all["success"], grid + ": " + all["message"]);
                // The where parameter repeats the ID > 0 condition alongside filter and sort, so
                // all three paging inputs are sent on every grid.
                JToken page = m_server.Get("api/" + grid + "?start=0&limit=1&filter=" + filter + "&sort=" + sort + "&where=" + Uri.EscapeDataString("ID > 0"));
                Assert.Equal((int)all["totalCount"], (int)page["totalCount"]);
                Assert.Equal(all["list"].Max(r => (long)r["ID"]), (long)page["list"].Single()["ID"]);

                // Smallest export layout: a title, base row index 1 and one column ID headed "Id".
                string config = JObject.FromObject(new { title = grid, baserowindex = 1, columns = new[] { new { name = "ID", header = "Id" } } }).ToString();
                JObject export = m_server.Send("POST", "api/" + grid, new { task = "EXPORTEXCEL", where = "", config = config });
                Assert.True((bool)export["success"], grid + ": " + export["message"]);
                // fileUrl is resolved relative to Web/Home.html, so a relative name such as
                // out.xls is fetched as Web/out.xls; a 200 answer shows the exported file is
                // served.
                Assert.Equal(HttpStatusCode.OK, m_server.Client.GetAsync(new Uri(new Uri(m_server.Client.BaseAddress, "Web/Home.html"), (string)export["fileUrl"])).Result.StatusCode);
            }
            // Checks that the file grid holds exactly one row and that its FS_ERRORS count is 1
            // for this folder.
            Assert.Equal(1, (long)m_server.Get("api/PATReportFileEss")["list"].Single()["FS_ERRORS"]);
            // Changes the description of the first generic row, sends the whole row back with PUT
            // and reads it again to show the change was stored.
            JToken generic = m_server.Get("api/PATReportGeneric")["list"].First();
            generic["DESCRIPTION"] = "Nota";
            Assert.True((bool)m_server.Send("PUT", "api/PATReportGeneric", generic)["success"]);
            Assert.Equal("Nota", (string)m_server.Get("api/PATReportGeneric")["list"].First()["DESCRIPTION"]);
            // The class grid also holds exactly one row here, marked NO_SHP.
            Assert.True((bool)m_server.Get("api/PATReportClassEss")["list"].Single()["NO_SHP"]);
        }

        [Fact]
        public void ConfigStatusVerifiesTheLastReport()
        {
            // Expects -2 before any check has run and 1 after a check that found an error; both
            // calls send an empty pat_path.
            Assert.Equal(-2, (int)m_server.Send("POST", "api/Config", new { pat_path = "" })["activePATStatus"]);
            Check("status", true);
            Assert.Equal(1, (int)m_server.Send("POST", "api/Config", new { pat_path = "" })["activePATStatus"]);
        }

        /// <summary>
        /// Export needs ICQLicenseCert, set to 2 here. Without it the task fails with the licence
        /// message and creates no folder. A clean report yields a five-line log, the report
        /// database copy and the personal config; a report with errors yields only the log, naming
        /// Boschi, and the message that the report is not valid.
        /// </summary>
        [Fact]
        public void CertificationIsExportedOnlyWithTheLicenceAndAValidReport()
        {
            string pat = Check("export", false);
            JObject refused = Action(new { task = "EXPORTCERTIFICATION", pat_path = pat });
            Assert.False((bool)refused["success"]);
            Assert.Contains("licenza specifica", (string)refused["message"]);
            Assert.False(Directory.Exists(Path.Combine(pat, CertificationFolder)));

            ProgramDefinitions.ICQLicenseCert = 2;
            JObject res = Action(new { task = "EXPORTCERTIFICATION", pat_path = pat });
            Assert.True((bool)res["success"], (string)res["message"]);
            string folder = Path.Combine(pat, CertificationFolder);
            Assert.Equal(5, File.ReadAllLines(Path.Combine(folder, "d9901010_IQ4RepControllo.log")).Length);
            Assert.True(File.Exists(Path.Combine(folder, "d9901020_IQ4DBControllo.sqllite")));
            Assert.True(File.Exists(Path.Combine(folder, "d9901030_IQ4ConfPersonal.config")));

            pat = Check("export2", true);
            res = Action(new { task = "EXPORTCERTIFICATION", pat_path = pat });
            Assert.Contains("non è valida", (string)res["message"]);
            folder = Path.Combine(pat, CertificationFolder);
            Assert.Contains("Boschi", File.ReadAllText(Path.Combine(folder, "d9901010_IQ4RepControllo.log")));
            Assert.False(File.Exists(Path.Combine(folder, "d9901020_IQ4DBControllo.sqllite")));

            // Reset deletes the Report folder, so this export finds no report and answers that the
            // check was not completed; the licence is set again because Reset cleared it.
            ServerFixture.Reset();
            ProgramDefinitions.ICQLicenseCert = 2;
            Assert.Contains("non è stata completata", (string)Action(new { task = "EXPORTCERTIFICATION", pat_path = pat })["message"]);
        }

        [Fact]
        public void CertificationIsImportedIntoTheActivePlan()
        {
            // Import reads the files that a prior export wrote into this folder.
            string pat = Check("import", false);
            long plan = AddPlan("Comune di Rossano Veneto", "12", "0005");
            // With neither licence field set the task answers that the function is not available.
            JObject refused = Action(new { task = "IMPORTCERTIFICATION", idPAT = plan, pat_path = pat });
            Assert.Contains("Funzione non disponibile", (string)refused["message"]);

            ProgramDefinitions.ICQLicenseCert = 2;
            Assert.True((bool)Action(new { task = "EXPORTCERTIFICATION", pat_path = pat })["success"]);
            // Import needs ICQLicenseType as well as ICQLicenseCert; with both set, it next needs
            // an idPAT, then a folder holding the certification files.
            ProgramDefinitions.ICQLicenseType = 2;
            // No idPAT is sent, so the task answers that no Q.C. configuration is active.
            Assert.Contains("Nessuna configurazione Q.C. attiva", (string)Action(new { task = "IMPORTCERTIFICATION", pat_path = pat })["message"]);
            JObject missing = Action(new { task = "IMPORTCERTIFICATION", idPAT = plan, pat_path = ServerFixture.Folder("empty") });
            Assert.False((bool)missing["success"]);
            Assert.Contains("presenza dei file di certificazione", (string)missing["message"]);

            JObject res = Action(new { task = "IMPORTCERTIFICATION", idPAT = plan, pat_path = pat });
            Assert.True((bool)res["success"], (string)res["message"]);
            // The plan's subfolder is protocol_archive_name: protocol 12, archive 0005 and "Comune
            // di Rossano Veneto" without "Comune di" and spaces give 12_0005_RossanoVeneto. Each
            // imported override and report gets an _Originale copy beside the working one.
            string config = Path.Combine("Config", "12_0005_RossanoVeneto");
            string report = Path.Combine("Report", "12_0005_RossanoVeneto");
            foreach (string file in new[] { Path.Combine(config, "d9901010_IQ4RepControllo.log"), Path.Combine(config, "ICQConfig_Ovr.xml"), Path.Combine(config, "ICQConfig_Ovr_Originale.xml"), Path.Combine(report, "report.sqlite"), Path.Combine(report, "report_Originale.sqlite") })
                Assert.True(File.Exists(file), file);
            // After import the test expects plan state 10 and no active plan, 0.
            Assert.Equal(10, Stato(plan));
            Assert.Equal(0, Program.PAT_GetActiveConfig());
        }

        [Fact]
        public void DefaultOverrideIsCopiedIntoThePlansFolder()
        {
            // Without a licence type the task is refused with this exact message. With
            // ICQLicenseType 2, the working override in Config is copied unchanged into
            // Config/3_0001_Piano and the plan's state becomes 1.
            long plan = AddPlan("Piano", "3", "0001");
            JObject refused = Action(new { task = "DEFAULTCONFIGOVR", idPAT = plan });
            Assert.False((bool)refused["success"]);
            Assert.Equal("Nessuna configurazione Q.C. attiva !", (string)refused["message"]);

            ProgramDefinitions.ICQLicenseType = 2;
            JObject res = Action(new { task = "DEFAULTCONFIGOVR", idPAT = plan });
            Assert.True((bool)res["success"], (string)res["message"]);
            Assert.Equal(File.ReadAllText(Path.Combine("Config", "ICQConfig_Ovr.xml")), File.ReadAllText(Path.Combine("Config", "3_0001_Piano", "ICQConfig_Ovr.xml")));
            Assert.Equal(1, Stato(plan));
        }
    }
}
