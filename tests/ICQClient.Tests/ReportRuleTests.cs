/*
 * Checks the rules under the reports and the certification, mostly by calling Program's static
 * methods and writing rows straight into the report database or the main PAT table. The rules
 * covered are how PAT_Certification_Verify scores the generic report rows, how the active plan's
 * folder name is built, how the Ess grids derive their columns from raw error counters, and how
 * Report.UpdateReport replaces the rows of an earlier run. Every test relies on the Reset in the
 * constructor and on tests never running in parallel, since the databases, the active plan and the
 * licence fields are shared.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BrideRo.Classes;
using Dapper;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>The rules that the reports and the certification rest on.</summary>
    [Collection("Server")]
    public class ReportRuleTests
    {
        private readonly ServerFixture m_server;

        public ReportRuleTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.Reset();
        }

        /// <summary>
        /// Replaces every generic report row with the values taken two at a time as ERRORID then
        /// SEVERITY, so the count must be even. The description is "Riga " plus the pair's start
        /// index: the third pair becomes "Riga 4".
        /// </summary>
        private static void Generic(params int[] errorIdAndSeverity)
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
            {
                RepGenericDao dao = new RepGenericDao(conn);
                dao.DeleteAll();
                for (int n = 0; n < errorIdAndSeverity.Length; n += 2)
                    dao.Insert(new RepGeneric { ERRORID = errorIdAndSeverity[n], SEVERITY = errorIdAndSeverity[n + 1], DESCRIPTION = "Riga " + n });
            }
        }

        /// <summary>
        /// Passes a throwaway list for the output lines and keeps only the result code.
        /// </summary>
        private static int Verify()
        {
            List<string> lines = new List<string>();
            return Program.PAT_Certification_Verify(ref lines);
        }

        [Fact]
        public void VerificationNeedsEveryStageAndCountsErrors()
        {
            // Expected results: 0 for this set, where every severity is 0; 2 for the next, which
            // adds two rows with nonzero severity; -2 for the third, which lacks the 0xF280 row
            // the first two hold; -1 when the report file is no database.
            Generic(0x1F200, 0, 0xF210, 0, 0xF220, 0, 0xF240, 0, 0xF280, 0, 0xF280, 0);
            Assert.Equal(0, Verify());
            Generic(0xF200, 0, 0xF210, 0, 0xF220, 0, 0xF240, 0, 0xF280, 0, 0x10029, 1, 0x1F200, 2);
            List<string> lines = new List<string>();
            Assert.Equal(2, Program.PAT_Certification_Verify(ref lines));
            // The sixth line matches the sixth row: ERRORID 0x10029 written as eight hex digits, a
            // space, then the description of pair index 10.
            Assert.Equal("00010029 Riga 10", lines[5]);
            Generic(0xF200, 0, 0xF210, 0, 0xF220, 0, 0xF240, 0, 0x10029, 1);
            Assert.Equal(-2, Verify());

            // Plain text in place of the report database makes opening it fail.
            File.WriteAllText(DbCheckAndCreate.GetDBFilePath(DBIdentifier.DB_REPORT), "non un database");
            Assert.Equal(-1, Verify());
        }

        /// <summary>
        /// Leaves a single plan in the PAT table, makes it active by its ID and returns the folder
        /// name built for it.
        /// </summary>
        private static string SubDir(string nome, string protocollo, string archivio, string nomeArchivio)
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetMainSqlConnection())
            {
                conn.Execute("DELETE FROM PAT");
                new PATDao(conn).Insert(new PAT { NOME = nome, NUMPROTOCOLLO = protocollo, NUMARCHIVIO = archivio, NOMEARCHIVIO = nomeArchivio });
                Program.PAT_SetActiveConfig((int)new PATDao(conn).GetByWhere(null).Single().ID);
            }
            return Program.PAT_GetActiveSubDir_Adv();
        }

        [Fact]
        public void PlanFolderNameHasDefaultsAndNoSpaces()
        {
            // No plan is active after Reset, so there is no folder name.
            Assert.Null(Program.PAT_GetActiveSubDir_Adv());
            Assert.Equal("12_0005_RossanoVeneto", SubDir("Comune di Rossano Veneto", "12", "0005", null));
            // Spaces are dropped from protocol and archive ("1 2" gives 12, "00 5" gives 005), and
            // a non-empty NOMEARCHIVIO replaces the name, so "Archivio Due" gives ArchivioDue.
            Assert.Equal("12_005_ArchivioDue", SubDir("Comune di X", "1 2", "00 5", "Archivio Due"));
            // Null or empty fields fall back to 000, 0000 and PATSenzaNome.
            Assert.Equal("000_0000_PATSenzaNome", SubDir(null, "", null, ""));
            // Under licence type 0 this form returns "" while the _Adv form gave the name; under
            // type 16 it returns the name too.
            Assert.Equal("", Program.PAT_GetActiveSubDir());
            ProgramDefinitions.ICQLicenseType = 16;
            Assert.Equal("000_0000_PATSenzaNome", Program.PAT_GetActiveSubDir());
        }

        [Fact]
        public void EssGridsComputeTheirColumns()
        {
            using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
            {
                // One file row for feature 7 with several error counters set; NO_DATO has no
                // counter here, so that flag must be false.
                new RepFileDao(conn).Insert(new RepFile { FILEPATH = "/pat/a", FILENAME = "Strade.shp", FEATUREID = 7, ERROR_CTRL_NOME = 2, ERROR_CTRL_PATH = 1, ERROR_ERR_TIPOLOGIA = 3, ERROR_NO_COOR = 4, ERROR_NO_METADATO = 1 });
                // Class 7 matches the file row's FEATUREID and class 8 has no file row;
                // ERROR_ERR_DOM is negative, yet the test expects BAD_VALUES 3.
                new RepClassDao(conn).Insert(new RepClass { FEATUREID = 7, FEATURENAME = "Strade", ERROR_CTRL_PATH = 1, ERROR_ERR_COD_MAT = 1, ERROR_NO_FIELD = 2, ERROR_RR_POSIZIONE = 5, ERROR_ERR_VALPRED = 1, ERROR_ERR_DOM = -3, ERROR_NULL_VALDOM = 2, ERROR_XML_ERR_00 = 1, ERROR_XML_ERR_09 = 2, ERROR_GENERIC = 1, ERROR_CONFIGURATION = 1, ERROR_NO_DATO = 1 });
                new RepClassDao(conn).Insert(new RepClass { FEATUREID = 8, FEATURENAME = "Fiumi", ERROR_CTRL_PATH = 1, ERROR_NO_METADATO = 1 });
            }

            JToken file = m_server.Get("api/PATReportFileEss")["list"].Single();
            Assert.Equal(6, (long)file["FS_ERRORS"]);
            Assert.True((bool)file["NO_COOR"]);
            Assert.False((bool)file["NO_DATO"]);
            Assert.True((bool)file["NO_METADATO"]);

            JToken[] classes = m_server.Get("api/PATReportClassEss")["list"].ToArray();
            // For class 7, BAD_PATH carries the matching file's FILEPATH; for class 8, with no
            // file row, it is "SI".
            Assert.Equal("/pat/a", (string)classes[0]["BAD_PATH"]);
            Assert.True((bool)classes[0]["BAD_NAME"]);
            Assert.True((bool)classes[0]["NO_SHP"]);
            Assert.False((bool)classes[0]["NO_COOR"]);
            Assert.Equal(7, (long)classes[0]["BAD_FIELDS"]);
            Assert.Equal(3, (long)classes[0]["BAD_VALUES"]);
            Assert.Equal(3, (long)classes[0]["BAD_METADATA"]);
            Assert.Equal(2, (long)classes[0]["OTHER_ERRORS"]);
            Assert.False((bool)classes[0]["NO_METADATA"]);
            Assert.Equal("SI", (string)classes[1]["BAD_PATH"]);
            Assert.False((bool)classes[1]["BAD_NAME"]);
            Assert.True((bool)classes[1]["NO_METADATA"]);
        }

        /// <summary>
        /// Runs UpdateReport twice with the same configuration; the second run's rows replace the
        /// first's rather than adding to them.
        /// </summary>
        [Fact]
        public void UpdateReplacesTheOldRowsAndOrdersTheFieldRows()
        {
            ICQResult config = new ICQResult();
            config.configs_020.Add(new ICQResult020 { featureid = 7, featurename = "Strade", featuretype = 2 });
            config.configs_020.Add(new ICQResult020 { featureid = 8, featurename = "Fiumi", featuretype = 2 });
            ICQResult first = new ICQResult();
            first.errors.Add(new ICQResultError { errorid = 0xF200, description = "Vecchia" });
            first.errors.Add(new ICQResultError { filepath = "/pat", filename = "vecchio.pdf" });
            Report.UpdateReport(config, new ICQStatus(), first);

            ICQResult second = new ICQResult();
            second.errors.Add(new ICQResultError { errorid = 0xF200, description = "Nuova" });
            // Field errors are added out of order on purpose, to show the order in which they are
            // stored.
            second.errors.Add(new ICQResultError { featureid = 7, objectnum = 10, fieldname = "B", description = "x" });
            second.errors.Add(new ICQResultError { featureid = 8, objectnum = 1, fieldname = "A", description = "x" });
            second.errors.Add(new ICQResultError { featureid = 7, objectnum = 9, fieldname = "C", description = "x" });
            second.errors.Add(new ICQResultError { featureid = 7, objectnum = 9, fieldname = "A", description = "x" });
            Report.UpdateReport(config, new ICQStatus(), second);

            using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
            {
                // Only the second run's generic row remains, and its result has no file errors, so
                // the old vecchio.pdf row is gone.
                Assert.Equal("Nuova", new RepGenericDao(conn).GetByWhere(null).Single().DESCRIPTION);
                Assert.Empty(new RepFileDao(conn).GetByWhere(null));
                // One class row for each of the two configured features.
                Assert.Equal(2, new RepClassDao(conn).GetByWhere(null).Count);
                // Stored order is feature name, then record number as a number, then field name:
                // Fiumi 1 A, then Strade 9 A, Strade 9 C and Strade 10 B, with 9 before 10.
                Assert.Equal(new[] { "Fiumi 1 A", "Strade 9 A", "Strade 9 C", "Strade 10 B" },
                    new RepClassFieldDao(conn).GetByWhere(null).OrderBy(r => r.ID).Select(r => r.FEATURENAME + " " + r.RECORDID + " " + r.FIELDNAME));
            }
        }
    }
}
