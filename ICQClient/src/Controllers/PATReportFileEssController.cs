/*
 * Extends the report-file controller with a post-query step that adds fields to each fetched row.
 * It sums eight ERROR_ count columns into FS_ERRORS and turns the three ERROR_NO_ columns into
 * booleans. These four new keys are written onto the row, so callers see them next to the database
 * columns.
 */
using ICQClient.Classes;
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient.Controllers
{
    /**
     * Report Files specialization to Esse3 GOMP 
     */
    public class PATReportFileEssController : PATReportFileController
    {
        override public void DoOnAfterGet(SQLiteConnection conn, IEnumerable<object> rows, long rowsCount)
        {
            foreach (dynamic row in rows)
            {
                IDictionary<string, object> orow;
                // Rows must be dictionary-backed dynamic objects, because the cast to IDictionary
                // is what lets new keys be added.
                orow = (IDictionary<string, object>)row;
                long errCount = 0;
                object val;
                bool FOG_COORIN = false;
                bool FOG_DATO = false;
                bool FOG_METADATO = false;
                
                //rem Fog report, exluding warnings !
                errCount = 0;
                val = row.ERROR_CTRL_NOME;
                // Each column is read through LongIfNull with fallback 0 and then added. For
                // example, ERROR_CTRL_NOME 2 and ERROR_ERR_TIPOLOGIA 1 with the rest at 0 give
                // FS_ERRORS 3.
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_CTRL_PATH;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_COD_GRP;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_COD_MAT;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_COD_TEMA;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_COD_CLASSE;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_COD_PRIMIT;
                errCount += ObjectCopier.LongIfNull(val, 0);
                val = row.ERROR_ERR_TIPOLOGIA;
                errCount += ObjectCopier.LongIfNull(val, 0);
                long FS_ERRORS = errCount;

                //rem !!!ATTENZIONE: se cambia la classe di errori bisogna modificare il codice di uscita del fog !!!
                val = row.ERROR_NO_COOR;
                // errCount is reassigned here rather than added to, so each flag reflects only its
                // own column and the NO_ counts never enter FS_ERRORS.
                errCount = ObjectCopier.LongIfNull(val, 0);
                if (errCount > 0)
                {
                    // COORIN non conforme.
                    FOG_COORIN = true;
                }
                val = row.ERROR_NO_DATO;
                errCount = ObjectCopier.LongIfNull(val, 0);
                if (errCount > 0)
                {
                    // Dato non conforme.
                    FOG_DATO = true;
                }
                val = row.ERROR_NO_METADATO;
                errCount = ObjectCopier.LongIfNull(val, 0);
                if (errCount > 0)
                {
                    // Metadato non conforme.
                    FOG_METADATO = true;
                }

                // Add throws if a key already exists, so a row must not pass through this method
                // twice or already carry these names.
                orow.Add("NO_COOR", FOG_COORIN);
                orow.Add("NO_DATO", FOG_DATO);
                orow.Add("NO_METADATO", FOG_METADATO);
                orow.Add("FS_ERRORS", FS_ERRORS);
            }
        }
    }
}
