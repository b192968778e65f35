/*
 * Exercises plans, municipalities and their links through the api/PatConfig, api/Comune and
 * api/PatActions endpoints. It checks the computed columns, the active plan held by Program, and
 * the Excel export fetched back over HTTP. The helpers post a row and then look up its ID by NOME,
 * so names must be unique within a test; Row reads a row by ID, or gives null once the row is
 * gone. The constructor resets the shared state before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>Plans, municipalities, their links, the active plan and the Excel export, from the started server.</summary>
    [Collection("Server")]
    public class PlanJobTests
    {
        private readonly ServerFixture m_server;

        public PlanJobTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.Reset();
        }

        /// <summary>
        /// Posts a plan with ID -1 to insert it and returns the ID found by name. An empty archivio
        /// is what blocks activation in ActivePlanIsToggledAndNeedsItsNumbers.
        /// </summary>
        private long AddPlan(string name, string protocollo = "", string archivio = "")
        {
            Assert.True((bool)m_server.Send("POST", "api/PatConfig", new { ID = -1, NOME = name, DESCRIZIONE = "Piano " + name, NUMPROTOCOLLO = protocollo, NUMARCHIVIO = archivio, NOMEARCHIVIO = "", STATO = 0 })["success"]);
            return Find("api/PatConfig", name);
        }

        /// <summary>
        /// Posts a municipality tied to idPAT through its own IDPAT column, where 0 leaves it
        /// without a plan. CODICE is built as C followed by the ISTAT code.
        /// </summary>
        private long AddComune(string name, string istat, long idPAT = 0)
        {
            Assert.True((bool)m_server.Send("POST", "api/Comune", new { ID = -1, NOME = name, PROVINCIA = "VI", CODICE = "C" + istat, ISTAT = istat, IDPAT = idPAT })["success"]);
            return Find("api/Comune", name);
        }

        /// <summary>
        /// Single() throws if the name matches no row or more than one.
        /// </summary>
        private long Find(string api, string name)
        {
            return (long)m_server.Get(api + "?where=" + Uri.EscapeDataString("NOME = '" + name + "'"))["list"].Single()["ID"];
        }

        private JObject Action(object body)
        {
            return m_server.Send("POST", "api/PatActions", body);
        }

        /// <summary>
        /// SingleOrDefault gives null once the ID is gone, which is how the deletes are checked.
        /// </summary>
        private JToken Row(string api, long id)
        {
            return m_server.Get(api + "?where=" + Uri.EscapeDataString("ID = " + id))["list"].SingleOrDefault();
        }

        [Fact]
        public void PlansAreListedWithTheirMunicipalitiesAndTheActiveMark()
        {
            // Two municipalities point at Uno through IDPAT. The plan list joins their names with
            // ' - ' in insertion order, and only the active plan gets ATTIVO = SI; the others get
            // an empty string.
            long uno = AddPlan("Uno", "12", "0005");
            long due = AddPlan("Due");
            AddComune("Cassola", "024025", uno);
            AddComune("Bassano", "024012", uno);
            Assert.True((bool)Action(new { task = "IMPOSTAATTIVO", idPAT = uno })["success"]);

            Assert.Equal("Cassola - Bassano", (string)Row("api/PatConfig", uno)["COMUNI_ASSOCIATI"]);
            Assert.Equal("SI", (string)Row("api/PatConfig", uno)["ATTIVO"]);
            Assert.Equal("", (string)Row("api/PatConfig", due)["COMUNI_ASSOCIATI"]);
            Assert.Equal("", (string)Row("api/PatConfig", due)["ATTIVO"]);

            // A plan is updated with PUT and deleted with DELETE on the same endpoint.
            Assert.True((bool)m_server.Send("PUT", "api/PatConfig", new { ID = due, NOME = "Due bis", DESCRIZIONE = "", NUMPROTOCOLLO = "7", NUMARCHIVIO = "", NOMEARCHIVIO = "", STATO = 1 })["success"]);
            Assert.Equal("7", (string)Row("api/PatConfig", due)["NUMPROTOCOLLO"]);
            Assert.True((bool)m_server.Send("DELETE", "api/PatConfig", new { ID = due })["success"]);
            Assert.Null(Row("api/PatConfig", due));
        }

        [Fact]
        public void MunicipalitiesAreListedWithTheirLinkMark()
        {
            long plan = AddPlan("Uno");
            // ASSOCIATO is SI for a municipality with a plan in IDPAT and '-' for one whose IDPAT
            // is 0.
            long linked = AddComune("Cassola", "024025", plan);
            long free = AddComune("Bassano", "024012");
            Assert.Equal("SI", (string)Row("api/Comune", linked)["ASSOCIATO"]);
            Assert.Equal("-", (string)Row("api/Comune", free)["ASSOCIATO"]);

            Assert.True((bool)m_server.Send("PUT", "api/Comune", new { ID = free, NOME = "Bassano del Grappa", PROVINCIA = "VI", CODICE = "A703", ISTAT = "024012", IDPAT = 0 })["success"]);
            Assert.Equal("Bassano del Grappa", (string)Row("api/Comune", free)["NOME"]);
            Assert.True((bool)m_server.Send("DELETE", "api/Comune", new { ID = free })["success"]);
            Assert.Null(Row("api/Comune", free));
        }

        [Fact]
        public void MunicipalitiesAreLinkedAndUnlinked()
        {
            long plan = AddPlan("Uno");
            long cassola = AddComune("Cassola", "024025");
            long bassano = AddComune("Bassano", "024012", plan);

            // Cassola is linked through ASSOCIAPATCOMUNE, while Bassano belongs to the plan
            // through IDPAT. Linking twice is refused with a fixed message, and the joined list
            // puts the linked municipality first.
            Assert.True((bool)Action(new { task = "ASSOCIAPATCOMUNE", idPAT = plan, idComune = cassola })["success"]);
            JObject twice = Action(new { task = "ASSOCIAPATCOMUNE", idPAT = plan, idComune = cassola });
            Assert.False((bool)twice["success"]);
            Assert.Equal("Comune già associato !", (string)twice["message"]);
            Assert.Equal("Cassola - Bassano", (string)Row("api/PatConfig", plan)["COMUNI_ASSOCIATI"]);

            // Unlinking works once; a second unlink is refused with its own fixed message.
            Assert.True((bool)Action(new { task = "DISASSOCIAPATCOMUNE", idPAT = plan, idComune = cassola })["success"]);
            JObject notLinked = Action(new { task = "DISASSOCIAPATCOMUNE", idPAT = plan, idComune = cassola });
            Assert.Equal("Comune non associato !", (string)notLinked["message"]);

            // DISASSOCIAPATCOMUNI clears the links and also Bassano's own IDPAT, so the plan lists
            // no municipality and Bassano shows '-'.
            Assert.True((bool)Action(new { task = "ASSOCIAPATCOMUNE", idPAT = plan, idComune = cassola })["success"]);
            Assert.True((bool)Action(new { task = "DISASSOCIAPATCOMUNI", idPAT = plan })["success"]);
            Assert.Equal("", (string)Row("api/PatConfig", plan)["COMUNI_ASSOCIATI"]);
            Assert.Equal("-", (string)Row("api/Comune", bassano)["ASSOCIATO"]);
        }

        [Fact]
        public void ActivePlanIsToggledAndNeedsItsNumbers()
        {
            long plan = AddPlan("Uno", "12", "0005");
            long incomplete = AddPlan("Due", "12", "");

            // IMPOSTAATTIVO toggles: the first call makes the plan active in Program, and a second
            // call on the same plan sets the active plan back to 0.
            Assert.True((bool)Action(new { task = "IMPOSTAATTIVO", idPAT = plan })["success"]);
            Assert.Equal((int)plan, Program.PAT_GetActiveConfig());
            Assert.True((bool)Action(new { task = "IMPOSTAATTIVO", idPAT = plan })["success"]);
            Assert.Equal(0, Program.PAT_GetActiveConfig());

            // A plan with an empty NUMARCHIVIO cannot be activated; the message names N. DvD, and
            // no plan becomes active.
            JObject res = Action(new { task = "IMPOSTAATTIVO", idPAT = incomplete });
            Assert.False((bool)res["success"]);
            Assert.Contains("N. DvD", (string)res["message"]);
            Assert.Equal(0, Program.PAT_GetActiveConfig());
        }

        /// <summary>
        /// Builds the export config as a JSON string. With baserowindex 3 the title lands on row 2,
        /// the headers on row 3 and the data from row 4, as the export test reads them.
        /// </summary>
        private static string ExcelConfig(string title, params object[] columns)
        {
            return JObject.FromObject(new { filenameprefix = title, title = title, baserowindex = 3, columns = columns }).ToString();
        }

        /// <summary>
        /// Resolves the returned fileUrl against Web/Home.html, downloads the file, and opens the
        /// first sheet of the xls workbook.
        /// </summary>
        private HSSFSheet Download(JObject res)
        {
            Assert.True((bool)res["success"], (string)res["message"]);
            var page = m_server.Client.GetAsync(new Uri(new Uri(m_server.Client.BaseAddress, "Web/Home.html"), (string)res["fileUrl"])).Result;
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            return (HSSFSheet)new HSSFWorkbook(page.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
        }

        [Fact]
        public void GridsAreExportedToExcelAndDownloaded()
        {
            long plan = AddPlan("Uno");
            AddComune("Cassola", "024025", plan);
            AddComune("Bassano", "024012");

            // The column with an empty name is left out of the sheet, so the header row holds two
            // cells. The plan row shows Uno with its one linked municipality.
            HSSFSheet plans = Download(m_server.Send("POST", "api/PatConfig", new
            {
                task = "EXPORTEXCEL", where = "",
                config = ExcelConfig("Piani", new { name = "NOME", header = "Nome", width = 100 }, new { name = "", header = "Nascosta" }, new { name = "COMUNI_ASSOCIATI", header = "Comuni", width = 100 })
            }));
            Assert.Equal("Piani", plans.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal(new[] { "Nome", "Comuni" }, plans.GetRow(3).Cells.Select(c => c.StringCellValue));
            Assert.Equal(new[] { "Uno", "Cassola" }, plans.GetRow(4).Cells.Select(c => c.StringCellValue));

            HSSFSheet comuni = Download(m_server.Send("POST", "api/Comune", new
            {
                task = "EXPORTEXCEL", where = "",
                config = ExcelConfig("Comuni", new { name = "ISTAT", header = "ISTAT", width = 60 }, new { name = "ASSOCIATO", header = "Associato", width = 60 })
            }));
            // Data rows follow insertion order.
            Assert.Equal(new[] { "024025", "SI" }, comuni.GetRow(4).Cells.Select(c => c.StringCellValue));
            Assert.Equal(new[] { "024012", "-" }, comuni.GetRow(5).Cells.Select(c => c.StringCellValue));
        }

        [Fact]
        public void UnknownTaskIsNotImplemented()
        {
            // A task the actions endpoint does not know returns this fixed message with success
            // false.
            JObject res = Action(new { task = "X" });
            Assert.False((bool)res["success"]);
            Assert.Equal("Funzione non implementata !!", (string)res["message"]);
        }

        [Fact]
        public void GridParametersFilterSortAndPage()
        {
            AddComune("Cassola", "024025");
            AddComune("Bassano", "024012");
            AddComune("Padova", "028060");
            // names returns the NOME column of a grid query in row order; q URL-encodes a
            // parameter.
            Func<string, string[]> names = query => m_server.Get("api/Comune?" + query)["list"].Select(r => (string)r["NOME"]).ToArray();
            Func<string, string> q = text => Uri.EscapeDataString(text);

            // The sort is DESC on NOME. A string filter without a comparison matches a substring,
            // so 024 selects both 024 codes; with comparison eq it matches exactly.
            Assert.Equal(new[] { "Padova", "Cassola", "Bassano" }, names("sort=" + q("[{\"property\":\"NOME\",\"direction\":\"DESC\"}]")));
            Assert.Equal(new[] { "Cassola", "Bassano" }, names("filter=" + q("[{\"type\":\"string\",\"field\":\"ISTAT\",\"value\":\"024\"}]")));
            Assert.Equal(new[] { "Padova" }, names("filter=" + q("[{\"type\":\"string\",\"comparison\":\"eq\",\"field\":\"NOME\",\"value\":\"Padova\"}]")));
            // A numeric gt filter on ID keeps the rows inserted after Cassola, which relies on IDs
            // growing with insertion order.
            long first = Find("api/Comune", "Cassola");
            Assert.Equal(new[] { "Bassano", "Padova" }, names("filter=" + q("[{\"type\":\"numeric\",\"comparison\":\"gt\",\"field\":\"ID\",\"value\":\"" + first + "\"}]")));
            // start is a zero-based row offset: start=1 with limit=1 returns the second row,
            // Bassano, while totalCount counts all three matches.
            JToken page = m_server.Get("api/Comune?start=1&limit=1&where=" + q("PROVINCIA = 'VI'"));
            Assert.Equal(3, (int)page["totalCount"]);
            Assert.Equal("Bassano", (string)page["list"].Single()["NOME"]);
        }
    }
}
