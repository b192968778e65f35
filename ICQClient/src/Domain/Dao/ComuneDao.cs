/*
 * Maps Comune entities to and from rows of the COMUNE table by overriding ICQDao hooks. One hook
 * builds a comma-separated column list with a matching anonymous values object, and PrepareEntity
 * builds an entity from a dynamic row.
 */
using ICQClient.Classes;
using Microsoft.CSharp.RuntimeBinder;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    public class ComuneDao : ICQDao<Comune>
    {
        public ComuneDao(SQLiteConnection connection)
            : base(connection)
        {
            m_tableName = "COMUNE";
        }

        protected override void PrepareNamesAndValues(Comune entity, ref string names, ref dynamic values)
        {
            // This path passes dbFieldsOnly as true, so it never lists or fills ASSOCIATO.
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        protected override void PrepareNamesAndValuesEx(Comune entity, bool dbFieldsOnly, ref string names, ref object values)
        {
            names = "NOME,PROVINCIA,CODICE,ISTAT,IDPAT";
            // The five stored columns are always listed; ASSOCIATO is appended only when
            // dbFieldsOnly is false.
            if (dbFieldsOnly)
            {
                // A null entity still sets names but leaves values as the caller passed it.
                if (entity != null)
                {
                    values = new
                    {
                        NOME = entity.NOME,
                        PROVINCIA = entity.PROVINCIA,
                        CODICE = entity.CODICE,
                        ISTAT = entity.ISTAT,
                        IDPAT = entity.IDPAT
                    };
                }
                return;
            }
            names += ",ASSOCIATO";
            if (entity != null)
            {
                values = new
                {
                    NOME = entity.NOME,
                    PROVINCIA = entity.PROVINCIA,
                    CODICE = entity.CODICE,
                    ISTAT = entity.ISTAT,
                    IDPAT = entity.IDPAT,
                    ASSOCIATO = entity.ASSOCIATO
                };
            }
        }

        protected override Comune PrepareEntity(dynamic values)
        {
            // IDPAT goes through ObjectCopier.LongIfNull with 0 as its second argument, while
            // every other field is assigned straight from the dynamic row.
            Comune obj = new Comune
            {
                ID = values.ID,
                NOME = values.NOME,
                PROVINCIA = values.PROVINCIA,
                CODICE = values.CODICE,
                ISTAT = values.ISTAT,
                IDPAT = ObjectCopier.LongIfNull(values.IDPAT, 0),
                ASSOCIATO = values.ASSOCIATO
            };
            return obj;
        }
    }
}
