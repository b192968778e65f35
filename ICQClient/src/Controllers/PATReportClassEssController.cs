/*
 * Adds summary error columns to each row of a class report. One override takes the rows produced
 * by PATReportClassController. For every row it folds many per-row error counters into a few
 * flags, summed counts and a file path, and adds them to the row as new keys. RepFile records are
 * loaded once per call, and each row's path lookup is done in memory against that list by
 * FEATUREID.
 */
using ICQClient.Classes;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Net.Http;
using Dapper;
using System.Web.Http;
using System.Collections;
using System.Dynamic;

namespace ICQClient.Controllers
{
    /// <summary>
    /// Inherits everything from PATReportClassController and changes only the per-row
    /// post-processing in DoOnAfterGet.
    /// </summary>
    public class PATReportClassEssController : PATReportClassController
    {
        /// <summary>
        /// Changes the rows in place and returns nothing. Each row must be castable to
        /// IDictionary&lt;string, object&gt;, because the new summary columns are added through
        /// that interface.
        /// </summary>
        public override void DoOnAfterGet(SQLiteConnection conn, IEnumerable<dynamic> rows, long rowsCount)
        {
            RepFileDao repFileDao = new RepFileDao(conn);
            // The file list is fetched with a null filter once, before the loop, so rows needing a
            // path lookup search this list instead of running one query per row.
            List<RepFile> repFiles = repFileDao.GetByWhere(null);

            foreach (var row in rows)
            {
                // The dynamic row is read through member access, such as row.FEATUREID, and
                // written through this dictionary view, which is how columns get added at runtime.
                IDictionary<string, object> values = (IDictionary<string, object>)row;

                // This feature id is the key that matches a row to its RepFile when a path error
                // is present.
                long featureID = row.FEATUREID;

                bool noCoor = false;
                var er = row.ERROR_NO_COOR;
                // Each counter goes through LongIfNull with 0 as the fallback. Only values above 0
                // count, so zero or negative counters leave flags false and add nothing to sums.
                long e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    noCoor = true;
                }

                bool noShp = false;
                er = row.ERROR_NO_DATO;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    noShp = true;
                }

                // badPath stays "" when there is no path error. With an error, it takes the
                // FILEPATH of the first RepFile whose FEATUREID matches; if none matches, it takes
                // "SI".
                string badPath = "";
                er = row.ERROR_CTRL_PATH;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    // List.Find returns the first match or null, so duplicate FEATUREIDs in
                    // repFiles resolve to the earliest entry.
                    RepFile repFile = repFiles.Find(f => f.FEATUREID == featureID);
                    if (repFile != null)
                    {
                        badPath = repFile.FILEPATH;
                    }
                    else
                    {
                        badPath = "SI";
                    }
                }

                // badName becomes true if any one of seven counters is positive. These counts are
                // not added up, so one error and many errors give the same flag.
                bool badName = false;
                er = row.ERROR_CTRL_NOME;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_COD_GRP;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_COD_MAT;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_COD_TEMA;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_COD_CLASSE;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_COD_PRIMIT;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }
                er = row.ERROR_ERR_TIPOLOGIA;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badName = true;
                }

                // badFields sums two counters. For example, ERROR_NO_FIELD = 2 and
                // ERROR_RR_POSIZIONE = 3 give 5.
                long badFields = 0;
                er = row.ERROR_NO_FIELD;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badFields += e;
                }
                er = row.ERROR_RR_POSIZIONE;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badFields += e;
                }

                // badValues adds up the three value-related counters: ERROR_ERR_VALPRED,
                // ERROR_ERR_DOM and ERROR_NULL_VALDOM.
                long badValues = 0;
                er = row.ERROR_ERR_VALPRED;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badValues += e;
                }

                er = row.ERROR_ERR_DOM;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badValues += e;
                }

                er = row.ERROR_NULL_VALDOM;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badValues += e;
                }

                // noMetadata is only a flag. The separate badMetadata below counts the XML errors.
                bool noMetadata = false;
                er = row.ERROR_NO_METADATO;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    noMetadata = true;
                }

                // badMetadata sums the ten counters ERROR_XML_ERR_00 through ERROR_XML_ERR_09. For
                // example, 1 in _00 and 4 in _07 give 5.
                long badMetadata = 0;
                er = row.ERROR_XML_ERR_00;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_01;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_02;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_03;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_04;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_05;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_06;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_07;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_08;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }
                er = row.ERROR_XML_ERR_09;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    badMetadata += e;
                }

                // otherErrors sums the generic and configuration counters.
                long otherErrors = 0;
                er = row.ERROR_GENERIC;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    otherErrors += e;
                }
                er = row.ERROR_CONFIGURATION;
                e = ObjectCopier.LongIfNull(er, 0);
                if (e > 0)
                {
                    otherErrors += e;
                }

                // IDictionary.Add throws if the key already exists, so the rows must not already
                // carry these column names, and running this method twice on the same rows would
                // fail. BAD_GEOMETRY is written as false for every row, with no counter read for
                // it.
                values.Add("NO_COOR", noCoor);
                values.Add("NO_SHP", noShp);
                values.Add("BAD_PATH", badPath);
                values.Add("BAD_NAME", badName);
                values.Add("BAD_FIELDS", badFields);
                values.Add("BAD_VALUES", badValues);
                values.Add("BAD_GEOMETRY", false);
                values.Add("NO_METADATA", noMetadata);
                values.Add("BAD_METADATA", badMetadata);
                values.Add("OTHER_ERRORS", otherErrors);
            }
        }
    }
}
