/*
 * Maps RepGeneric objects to and from the REPGENERIC table over a SQLite connection by overriding
 * the ICQDao hooks. The constructor fixes the table name. PrepareNamesAndValues gives a
 * comma-separated column list and an anonymous object holding the matching values. PrepareEntity
 * rebuilds an entity from a dynamic row.
 */
using System.Data.SQLite;
namespace ICQClient.Domain.Dao
{
    public class RepGenericDao : ICQDao<RepGeneric>
    {
        public RepGenericDao(SQLiteConnection connection) : base(connection)
        {
            base.m_tableName = "REPGENERIC";
        }

        protected override void PrepareNamesAndValues(RepGeneric entity, ref string names, ref object values)
        {
            // The column list is set even when entity is null, leaving values untouched. ID is not
            // in it, and the order matches the anonymous object below.
            names = "ERRORID,FACILITY,SEVERITY,FILETYPE,ERRORTYPE,SOURCEID,OBJECTTYPE,OBJECTID,OBJECTNUM,DESCRIPTION";
            if (entity != null)
            {
                // Each anonymous property takes its member's name, so the property names equal the
                // column names listed above.
                values = new
                {
                    entity.ERRORID,
                    entity.FACILITY,
                    entity.SEVERITY,
                    entity.FILETYPE,
                    entity.ERRORTYPE,
                    entity.SOURCEID,
                    entity.OBJECTTYPE,
                    entity.OBJECTID,
                    entity.OBJECTNUM,
                    entity.DESCRIPTION
                };
            }
        }

        protected override RepGeneric PrepareEntity(dynamic values)
        {
            RepGeneric repGeneric = new RepGeneric();
            // ID is read back from the row although it is never written through the column list
            // above. Dynamic member access fails only at runtime if a column is missing.
            repGeneric.ID = values.ID;
            repGeneric.ERRORID = values.ERRORID;
            repGeneric.FACILITY = values.FACILITY;
            repGeneric.SEVERITY = values.SEVERITY;
            repGeneric.FILETYPE = values.FILETYPE;
            repGeneric.ERRORTYPE = values.ERRORTYPE;
            repGeneric.SOURCEID = values.SOURCEID;
            repGeneric.OBJECTTYPE = values.OBJECTTYPE;
            repGeneric.OBJECTID = values.OBJECTID;
            repGeneric.OBJECTNUM = values.OBJECTNUM;
            repGeneric.DESCRIPTION = values.DESCRIPTION;
            return repGeneric;
        }
    }
}
