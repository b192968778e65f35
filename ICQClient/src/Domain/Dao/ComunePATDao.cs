/*
 * Maps ComunePAT entities to and from COMUNEPAT rows through the ICQDao base, which uses the table
 * name set in the constructor. Writes take the column list IDCOMUNE,IDPAT and an anonymous object
 * of matching values, while reads build an entity from a dynamic row.
 */
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    public class ComunePATDao : ICQDao<ComunePAT>
    {
        public ComunePATDao(SQLiteConnection connection) : base(connection)
        {
            m_tableName = "COMUNEPAT";
        }

        protected override void PrepareNamesAndValues(ComunePAT entity, ref string names, ref dynamic values)
        {
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        protected override void PrepareNamesAndValuesEx(ComunePAT entity, bool dbFieldsOnly, ref string names, ref object values)
        {
            // The column list is set even for a null entity, and dbFieldsOnly does not change it.
            names = "IDCOMUNE,IDPAT";

            if (entity != null)
            {
                values = new { IDCOMUNE = entity.IDCOMUNE, IDPAT = entity.IDPAT };
            }
        }

        protected override ComunePAT PrepareEntity(dynamic values)
        {
            var obj = new ComunePAT();

            // ID is read here but never appears in the written columns.
            obj.ID = values.ID;
            obj.IDCOMUNE = Classes.ObjectCopier.LongIfNull(values.IDCOMUNE, 0);
            obj.IDPAT = Classes.ObjectCopier.LongIfNull(values.IDPAT, 0);

            return obj;
        }
    }
}
