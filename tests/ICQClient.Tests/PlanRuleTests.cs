/*
 * Checks the rules below the controllers. It covers how GridFilterHandler turns grid filter and
 * sort JSON into SQL text, and how QueryParser reads that text back and matches objects against
 * it. It also covers how Program assembles a plan's municipalities, how the Excel export writes
 * each column type, and which entries OldFilesCleaner deletes. Most tests call these pieces
 * directly; the export test goes through the server and then opens the written file from the cache
 * folder. The constructor resets the shared state before each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICQClient.Classes;
using ICQClient.Controllers.BaseController;
using ICQClient.Domain;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>The rules that the grids, links and exports rest on.</summary>
    [Collection("Server")]
    public class PlanRuleTests
    {
        private readonly ServerFixture m_server;

        public PlanRuleTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.Reset();
        }

        /// <summary>
        /// Feeds filter and sort JSON to a new handler and returns the combined where and order
        /// text for the given base clause.
        /// </summary>
        private static string Where(string where, string filter, string sort)
        {
            GridFilterHandler handler = new GridFilterHandler();
            handler.SetFilter(filter);
            handler.SetSorter(sort);
            return handler.GetWhereString(where, true, true);
        }

        [Fact]
        public void GridFilterBuildsClausesAndSorts()
        {
            // With nothing given the result is empty. Numeric filters become parenthesised clauses
            // joined by AND: gt maps to >, a missing comparison means =, and a non-numeric value
            // is dropped.
            Assert.Equal("", Where(null, null, null));
            Assert.Equal(" WHERE  (ID > 5) AND  (ID = 2)", Where(null, "[{\"type\":\"numeric\",\"comparison\":\"gt\",\"field\":\"ID\",\"value\":\"5\"},{\"type\":\"numeric\",\"field\":\"ID\",\"value\":\"2\"},{\"type\":\"numeric\",\"field\":\"ID\",\"value\":\"x\"}]", null));
            // A base where clause is wrapped in parentheses ahead of the filters. String filters
            // match by LIKE with % on both sides once quotes are removed from the value. An empty
            // value becomes = '', eq becomes =, and <NULL> becomes IS NULL.
            Assert.Equal(" WHERE  (A = 1)  AND  (NOME LIKE '%ab%') AND  (NOME = '') AND  (NOME = 'c') AND  (NOME IS NULL)",
                Where("A = 1", "[{\"type\":\"string\",\"field\":\"NOME\",\"value\":\"a'b\"},{\"type\":\"string\",\"field\":\"NOME\",\"value\":\"\"},{\"type\":\"string\",\"comparison\":\"eq\",\"field\":\"NOME\",\"value\":\"c\"},{\"type\":\"string\",\"field\":\"NOME\",\"value\":\"<NULL>\"}]", null));
            // A field name with spaces and a semicolon, and a sort property ending in a semicolon,
            // yield no clause at all.
            Assert.Equal("", Where(null, "[{\"type\":\"string\",\"field\":\"NOME; DROP TABLE PAT\",\"value\":\"x\"}]", "[{\"property\":\"NOME DESC;\",\"direction\":\"DESC\"}]"));
            // Only DESC in capitals adds DESC; a lowercase desc leaves the column unmarked. A sort
            // wrapped in an object under sorts is also read, and a dotted, bracketed name such as
            // t.[ID] is kept.
            Assert.Equal(" ORDER BY  NOME DESC,  ID", Where(null, null, "[{\"property\":\"NOME\",\"direction\":\"DESC\"},{\"property\":\"ID\",\"direction\":\"desc\"}]"));
            Assert.Equal(" ORDER BY  t.[ID]", Where(null, null, "{\"sorts\":[{\"property\":\"t.[ID]\",\"direction\":\"ASC\"}]}"));
        }

        [Fact]
        public void QueryIsParsedAndMatched()
        {
            // Parsing keeps the field names in order, keeps the LIKE pattern as text and the
            // number as a long, and takes LIMIT and OFFSET out as numbers.
            QueryData query = QueryParser.ParseQuery(" WHERE  (FEATURENAME LIKE '%Str%') AND  (PARENTID >= 2) LIMIT 10 OFFSET 20");
            Assert.Equal(10, query.limit);
            Assert.Equal(20, query.offset);
            Assert.Equal(new[] { "FEATURENAME", "PARENTID" }, query.queryFields.Select(f => f.fieldName));
            Assert.Equal("%Str%", query.queryFields[0].fieldValue);
            Assert.Equal(2L, query.queryFields[1].fieldValue);

            // LIKE and = compare case-sensitively, >= compares numbers, and = 1 matches a true
            // bool.
            Assert.True(query.Match(new CfgFeature { FEATURENAME = "Strade", PARENTID = 2 }));
            Assert.False(query.Match(new CfgFeature { FEATURENAME = "strade", PARENTID = 2 }));
            Assert.False(query.Match(new CfgFeature { FEATURENAME = "Strade", PARENTID = 1 }));
            Assert.True(QueryParser.ParseQuery("MODE_MUSTBEPRESENT = 1").Match(new CfgFeature { MODE_MUSTBEPRESENT = true }));
            Assert.False(QueryParser.ParseQuery("FEATURENAME = 'a'").Match(new CfgFeature { FEATURENAME = "A" }));
            // A field the object lacks filters nothing out. A quoted value containing a space, or
            // starting with one, gives no parsed field. A default CfgFeature fails NOTE = 'a'.
            Assert.True(QueryParser.ParseQuery("UNKNOWN = 3").Match(new CfgFeature()));
            Assert.Null(QueryParser.ParseQuery("FEATURENAME = 'a b'").queryFields.SingleOrDefault());
            Assert.Empty(QueryParser.ParseQuery("(FEATURENAME = ' a')").queryFields);
            Assert.False(QueryParser.ParseQuery("NOTE = 'a'").Match(new CfgFeature()));
        }

        [Fact]
        public void PlanMunicipalitiesComeFromLinksAndFromTheirOwnPlan()
        {
            // Plan 5 owns Own and Both through IDPAT. The links tie Both and Linked to it, plus
            // one link to an ID with no municipality.
            List<Comune> comuni = new List<Comune>
            {
                new Comune { ID = 1, NOME = "Linked" },
                new Comune { ID = 2, NOME = "Own", IDPAT = 5 },
                new Comune { ID = 3, NOME = "Both", IDPAT = 5 },
                new Comune { ID = 4, NOME = "Other", IDPAT = 6 },
            };
            List<ComunePAT> links = new List<ComunePAT>
            {
                new ComunePAT { IDCOMUNE = 3, IDPAT = 5 },
                new ComunePAT { IDCOMUNE = 1, IDPAT = 5 },
                new ComunePAT { IDCOMUNE = 4, IDPAT = 7 },
                new ComunePAT { IDCOMUNE = 9, IDPAT = 5 },
            };
            // Linked municipalities come first in link order, skipping the missing ID, then those
            // that own the plan in list order. Both appears twice because duplicates are not
            // removed. A plan with neither links nor owners gives an empty list.
            Assert.Equal(new[] { "Both", "Linked", "Own", "Both" }, Program.PAT_GetConfigComuni(5, comuni, links).Select(c => c.NOME));
            Assert.Empty(Program.PAT_GetConfigComuni(8, comuni, links));
        }

        [Fact]
        public void ExportWritesEachColumnTypeAsItsCell()
        {
            // A name longer than a cell can hold, and a description that parses as a date, feed
            // the typed columns.
            string longText = new string('x', 40000);
            Assert.True((bool)m_server.Send("POST", "api/PatConfig", new { ID = -1, NOME = longText, DESCRIZIONE = "2026-03-04", NUMPROTOCOLLO = "1", NUMARCHIVIO = "2", NOMEARCHIVIO = "", STATO = 0 })["success"]);
            string config = JObject.FromObject(new
            {
                title = "Tipi", baserowindex = 1,
                columns = new object[]
                {
                    new { name = "ID", header = "Id" },
                    new { name = "NOME", header = "Nome" },
                    new { name = "DESCRIZIONE", header = "Data", type = "date" },
                    new { name = "NUMARCHIVIO", header = "Numero", type = "float" },
                    new { name = "ID", header = "Si", type = "boolean" },
                    new { name = "STATO", header = "No", type = "bool" },
                    new { name = "NUMPROTOCOLLO", header = "Intero", type = "int" },
                }
            }).ToString();
            // With no filenameprefix, the file name still starts with ICQ_ICQ_.
            JObject res = m_server.Send("POST", "api/PatConfig", new { task = "EXPORTEXCEL", where = "", config = config });
            Assert.True((bool)res["success"], (string)res["message"]);
            Assert.StartsWith("ICQ_ICQ_", (string)res["fileName"]);

            // The file is opened from the ICQ folder under the default cache path. With
            // baserowindex 1 the data row is row 2.
            string file = Path.Combine(ProgramDefinitions.ICQCachePath_Default, "ICQ", (string)res["fileName"]);
            IRow row;
            using (FileStream fs = File.OpenRead(file))
                row = new HSSFWorkbook(fs).GetSheetAt(0).GetRow(2);
            // The untyped ID is numeric and the long text is cut to 32766 characters. date and
            // float parse their text, boolean and bool write SI for the nonzero ID and NO for
            // STATO 0, and int writes 1.
            Assert.Equal(CellType.Numeric, row.GetCell(0).CellType);
            Assert.Equal(32766, row.GetCell(1).StringCellValue.Length);
            Assert.Equal(new DateTime(2026, 3, 4), row.GetCell(2).DateCellValue);
            Assert.Equal(2.0, row.GetCell(3).NumericCellValue);
            Assert.Equal("SI", row.GetCell(4).StringCellValue);
            Assert.Equal("NO", row.GetCell(5).StringCellValue);
            Assert.Equal(1.0, row.GetCell(6).NumericCellValue);
        }

        [Fact]
        public void OldFilesAreCleanedFromYesterdaysMidnight()
        {
            // The cut-off is midnight one day back: a file written exactly then is deleted, and
            // one written a minute later stays.
            string folder = ServerFixture.Folder("cleaner", "old.xls", "recent.xls", Path.Combine("olddir", "a.xls"), Path.Combine("newdir", "b.xls"));
            File.SetLastWriteTime(Path.Combine(folder, "old.xls"), DateTime.Today.AddDays(-1));
            File.SetLastWriteTime(Path.Combine(folder, "recent.xls"), DateTime.Today.AddDays(-1).AddMinutes(1));
            File.SetLastWriteTime(Path.Combine(folder, "olddir", "a.xls"), DateTime.Today.AddDays(-3));
            // olddir's own time is set explicitly because creating a.xls inside it gave the folder
            // the current time. newdir keeps the current time.
            Directory.SetLastWriteTime(Path.Combine(folder, "olddir"), DateTime.Today.AddDays(-3));

            // Files and folders last written at or before the cut-off are removed, so only
            // recent.xls and newdir remain.
            OldFilesCleaner.CleanOutPutData(folder, 1);

            Assert.Equal(new[] { "recent.xls" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal(new[] { "newdir" }, Directory.GetDirectories(folder).Select(Path.GetFileName));
        }
    }
}
