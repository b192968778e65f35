/*
 * Tests the engine's parts below the HTTP layer. These are the parser that splits an engine result
 * into generic, file, class and field reports, and the reader of the Excel class summary. They
 * also cover the feature DAO with its flags and paging, and the exceptions thrown by the wrapper's
 * Ex calls. The constructor resets the shared state through ServerFixture.Reset before each test.
 * The class sits in the Server collection, so it does not run alongside the server tests.
 */
using System;
using System.IO;
using System.Linq;
using BrideRo;
using BrideRo.Classes;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using Xunit;

namespace ICQClient.Tests
{
    /// <summary>The rules that the engine's jobs rest on, in the project's own code.</summary>
    [Collection("Server")]
    public class EngineRuleTests
    {
        public EngineRuleTests(ServerFixture server)
        {
            ServerFixture.Reset();
        }

        /// <summary>
        /// Derives from ICQWrapper only so the test can call LoadSummaryFromFile on a file
        /// directly, without running a check.
        /// </summary>
        private class SummaryReader : ICQWrapper
        {
            public ICQSummary Read(string file)
            {
                return LoadSummaryFromFile(file);
            }
        }

        [Fact]
        public void ParserSendsEachErrorToItsReports()
        {
            // Three configured features: Strade and Fiumi have no special flags, while Ignorata is
            // marked MODE_DONOTIMPORT, has no errors and does not appear in the class report.
            ICQResult config = new ICQResult();
            config.configs_020.Add(new ICQResult020 { featureid = 7, featurename = "Strade", featuretype = 2, competenza = "COM" });
            config.configs_020.Add(new ICQResult020 { featureid = 8, featurename = "Fiumi", featuretype = 2, competenza = "PRV" });
            config.configs_020.Add(new ICQResult020 { featureid = 9, featurename = "Ignorata", featuretype = 2, featureflags = ICQConfigFeatureFlags.MODE_DONOTIMPORT });
            ICQResult result = new ICQResult();
            // Five errors: one with neither file nor feature, one on a plain file, one on a
            // feature's file, one on a feature's field and record, and one on Fiumi whose error id
            // is in ICQParserErrorsToSkip.
            result.errors.Add(new ICQResultError { errorid = 0xF200, description = "Avvio" });
            result.errors.Add(new ICQResultError { filepath = "/pat", filename = "x.pdf", errortype = 32, description = "File x" });
            result.errors.Add(new ICQResultError { filepath = "/pat", filename = "Strade.shp", featureid = 7, errortype = 40, description = "Senza coordinate" });
            result.errors.Add(new ICQResultError { featureid = 7, fieldname = "CODICE", objectnum = 3, errortype = 51, description = "Campo mancante" });
            result.errors.Add(new ICQResultError { featureid = 8, errorid = unchecked((int)ICQParserErrorsToSkip.ERRC_GENERAL_NOISTATCODE), description = "ISTAT" });

            ICQParser parser = new ICQParser();
            parser.ParseErrors(config, result);

            // The bare error goes only to the generic report. Both file errors go to the file
            // report, and the one on Strade.shp is also counted in error_NO_COOR.
            Assert.Equal("Avvio", parser.Report_GetGeneric().Single().description);
            Assert.Equal(2, parser.Report_GetFiles().Count);
            Assert.Equal(1, parser.Report_GetFiles().Single(f => f.fileName == "Strade.shp").error_NO_COOR);
            // Classes appear in config order for the features that errors name. Strade gathers its
            // file and field errors, with their descriptions joined by ' / '. Fiumi is listed with
            // zero errors because its only error is on the skip list.
            Assert.Equal(new[] { 7, 8 }, parser.Report_GetClasses().Select(c => c.featureID));
            ICQReport_Class strade = parser.Report_GetClasses()[0];
            Assert.Equal(2, strade.errorsCount);
            Assert.Equal("Senza coordinate / Campo mancante", strade.description);
            Assert.Equal(1, strade.error_NO_FIELD);
            Assert.Equal(0, parser.Report_GetClasses()[1].errorsCount);
            // The field error also yields one class-field row, with the feature name taken from
            // the config and the object number stored as recordID.
            ICQReport_ClassField field = parser.Report_GetClassFields().Single();
            Assert.Equal("CODICE", field.fieldName);
            Assert.Equal(3, field.recordID);
            Assert.Equal("Strade", field.featureName);
        }

        [Fact]
        public void SummaryIsReadUpToTheFirstMissingRowAndTheCFileWins()
        {
            string pat = ServerFixture.Folder("summary");
            string file = Path.Combine(pat, "SintesiClassi_C.xls");
            // Alfa has every column filled and Beta only the flag columns; then comes a missing
            // row, then Gamma.
            ServerFixture.Summary(file,
                new object[] { "Alfa", "G", "M", "T", "Descr", "Tipo", "Fonte", "SI", "si", 0 },
                new object[] { "Beta", null, null, null, null, null, null, 2, "NO", -1 },
                null,
                new object[] { "Gamma", null, null, null, null, null, null, "SI" });

            // Reading stops at the missing row, so Gamma is dropped, and Alfa is recorded at riga
            // 2.
            ICQSummary summary = new SummaryReader().Read(file);
            Assert.Equal(new[] { "Alfa", "Beta" }, summary.summaryentries.Select(e => e.nome));
            Assert.Equal(2, summary.summaryentries[0].riga);
            Assert.Equal("Fonte", summary.summaryentries[0].fonte);
            // Flag cells are read loosely: 'SI' and 'si' both count as yes, 2 counts as present,
            // and 0 and -1 both leave utilizzato false.
            Assert.True(summary.summaryentries[0].presente && summary.summaryentries[0].presenteac && !summary.summaryentries[0].utilizzato);
            Assert.True(summary.summaryentries[1].presente && !summary.summaryentries[1].presenteac && !summary.summaryentries[1].utilizzato);

            // An R summary that declares Delta present is added beside the C one. The check then
            // reports two errors with severity above zero and none about Delta, so only the C
            // summary is read.
            ServerFixture.Summary(Path.Combine(pat, "SintesiClassi_R.xls"), ServerFixture.Present("Delta"));
            ICQWrapper wrapper = Program.ICQ_InitWrapper();
            wrapper.SetPATRootDirectory(pat);
            Assert.Equal(0, wrapper.CheckClassesSummary(pat));
            ICQResult result = null;
            wrapper.PerformTest(ref result);
            string[] missing = result.errors.Where(e => e.severity > 0).Select(e => e.description).ToArray();
            Assert.Equal(2, missing.Length);
            Assert.DoesNotContain(missing, m => m.Contains("Delta"));
        }

        [Fact]
        public void FeatureFlagsRoundTripThroughTheEngine()
        {
            // The DAO built with a null connection still inserts and reads back. The three flags
            // set come back true, and the others stay false.
            CfgFeatureDao dao = new CfgFeatureDao(null);
            Assert.Equal(1, dao.Insert(new CfgFeature { FEATURENAME = "Flags", MODE_MUSTBEPRESENT = true, FLAGS_IGNOREFEATURE = true, FLAGS_MUSTBETYPED = true }));

            CfgFeature read = dao.GetByWhere("FEATURENAME = 'Flags'").Single();
            Assert.True(read.MODE_MUSTBEPRESENT && read.FLAGS_IGNOREFEATURE && read.FLAGS_MUSTBETYPED);
            Assert.False(read.MODE_OPTIONAL || read.MODE_DONOTIMPORT || read.FLAGS_CHECKONLY || read.FLAGS_NOMETADATA);
            // Reading the same feature from the wrapper by its ID fills configs_020 with one entry
            // whose featureflags combine exactly the three flags set. This line relies on a
            // wrapper being registered after the DAO calls.
            ICQResult config = null;
            Program.ICQ_GetWrapper().GetConfig(0x20, read.ID, ref config);
            Assert.Equal(ICQConfigFeatureFlags.MODE_MUSTBEPRESENT | ICQConfigFeatureFlags.FLAGS_IGNOREFEATURE | ICQConfigFeatureFlags.FLAGS_MUSTBETYPED, config.configs_020.Single().featureflags);
        }

        [Fact]
        public void OffsetAndLimitCountMatchingRecords()
        {
            // Three of the five names contain M. LIMIT and OFFSET in the where text apply to the
            // matching rows: OFFSET 2 LIMIT 1 skips A-M1 and C-M2 and returns E-M3, and a null
            // where returns all five.
            CfgFeatureDao dao = new CfgFeatureDao(null);
            foreach (string name in new[] { "A-M1", "B-X", "C-M2", "D-X", "E-M3" })
                dao.Insert(new CfgFeature { FEATURENAME = name });

            Assert.Equal(new[] { "E-M3" }, dao.GetByWhere("FEATURENAME LIKE '%M%' LIMIT 1 OFFSET 2").Select(f => f.FEATURENAME));
            Assert.Equal(new[] { "A-M1", "C-M2" }, dao.GetByWhere("FEATURENAME LIKE '%M%' LIMIT 2").Select(f => f.FEATURENAME));
            Assert.Equal(5, dao.GetByWhere(null).Count);
        }

        [Fact]
        public void SetAndDeleteThrowTheEnginesLastError()
        {
            // Changing or deleting an object ID that does not exist throws a plain Exception whose
            // message carries that ID.
            ICQWrapper wrapper = Program.ICQ_InitWrapper();
            ICQResult change = new ICQResult();
            change.configs_030.Add(new ICQResult030 { objectid = 999 });
            Exception set = Assert.Throws<Exception>(() => wrapper.SetConfigEx(ref change));
            Assert.Contains("999", set.Message);
            Exception delete = Assert.Throws<Exception>(() => wrapper.DeleteConfigEx(0x40, 998));
            Assert.Contains("998", delete.Message);
        }
    }
}
