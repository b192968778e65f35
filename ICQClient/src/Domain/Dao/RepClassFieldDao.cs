/*
 * Maps RepClassField entities to and from rows of the REPCLASSFIELD table over an SQLite
 * connection, handing the table name to the base DAO and overriding its two mapping hooks. One
 * hook gives the column list plus a value object in the same order; the other rebuilds an entity
 * from a dynamic row. Adding a column means editing both hooks together.
 */
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    public class RepClassFieldDao : ICQDao<RepClassField>
    {
        public RepClassFieldDao(SQLiteConnection connection)
            : base(connection) {
            m_tableName = "REPCLASSFIELD";
        }

        /// <summary>
        /// The names string and the anonymous object's members must list the same columns in the
        /// same order; ID is left out of both.
        /// </summary>
        protected override void PrepareNamesAndValues(RepClassField entity, ref string names, ref object values) {
            names = "FEATUREID,FEATURENAME,DESCRIPTION,RECORDID,FIELDNAME,"
                + "ERRORSCOUNT,ERROR_GENERIC,ERROR_ERR_VALPRED,"
                + "ERROR_ERR_DOM,ERROR_NO_FIELD,ERROR_RR_POSIZIONE,"
                + "ERROR_NULL_VALDOM,COMPETENZA";
            // On a null entity, names is still filled but values keeps whatever the caller passed
            // in.
            if (entity != null)
                values = new {
                    entity.FEATUREID,
                    entity.FEATURENAME,
                    entity.DESCRIPTION,
                    entity.RECORDID,
                    entity.FIELDNAME,
                    entity.ERRORSCOUNT,
                    entity.ERROR_GENERIC,
                    entity.ERROR_ERR_VALPRED,
                    entity.ERROR_ERR_DOM,
                    entity.ERROR_NO_FIELD,
                    entity.ERROR_RR_POSIZIONE,
                    entity.ERROR_NULL_VALDOM,
                    entity.COMPETENZA
                };
        }

        protected override RepClassField PrepareEntity(dynamic values) {
            // ID is read here though never written, so rows handed in must carry it; text fields
            // are assigned uncast and may be null, while the long-cast fields fail on a null
            // value.
            var item = new RepClassField {
                ID = (long)values.ID,
                FEATUREID = (long)values.FEATUREID,
                FEATURENAME = values.FEATURENAME,
                DESCRIPTION = values.DESCRIPTION,
                RECORDID = (long)values.RECORDID,
                FIELDNAME = values.FIELDNAME,
                ERRORSCOUNT = (long)values.ERRORSCOUNT,
                ERROR_GENERIC = (long)values.ERROR_GENERIC,
                ERROR_ERR_VALPRED = (long)values.ERROR_ERR_VALPRED,
                ERROR_ERR_DOM = (long)values.ERROR_ERR_DOM,
                ERROR_NO_FIELD = (long)values.ERROR_NO_FIELD,
                ERROR_RR_POSIZIONE = (long)values.ERROR_RR_POSIZIONE,
                ERROR_NULL_VALDOM = (long)values.ERROR_NULL_VALDOM,
                COMPETENZA = values.COMPETENZA
            };
            return item;
        }
    }
}
