using ICQClient.Classes;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
  public class PATDao : ICQDao<PAT>
  {

    /// <summary>
    /// Costruttore
    /// </summary>
    /// <param name="connection">La connessione al database</param>
    public PATDao(SQLiteConnection connection)
      : base(connection)
    {
      // The base DAO uses this table name when it builds its queries.
      m_tableName = "PAT";
    }

    /// <summary>
    /// Ottiene le stringhe dei nomi e dei valori da inserire nella query di inserimento/aggiornamento
    /// </summary>
    protected override void PrepareNamesAndValues(PAT entity, ref string names, ref object values)
    {
      // Passing true keeps the field list limited to the six database columns.
      PrepareNamesAndValuesEx(entity, true, ref names, ref values);
    }

    protected override void PrepareNamesAndValuesEx(PAT entity, bool dbFieldsOnly, ref string names, ref object values)
    {
      names = "NOME,DESCRIZIONE,NUMPROTOCOLLO,NUMARCHIVIO,NOMEARCHIVIO,STATO";

      if (dbFieldsOnly)
      {
        // When entity is null, names is still set but values is left as the caller passed it.
        if (entity != null)
          values = new
          {
            entity.NOME,
            entity.DESCRIZIONE,
            entity.NUMPROTOCOLLO,
            entity.NUMARCHIVIO,
            entity.NOMEARCHIVIO,
            entity.STATO
          };
      }
      else
      {
        // COMUNI_ASSOCIATI is added only when dbFieldsOnly is false. PrepareNamesAndValues always
        // passes true, so insert and update queries never write this field.
        names += (",COMUNI_ASSOCIATI");
        if (entity != null)
          values = new
          {
            entity.NOME,
            entity.DESCRIZIONE,
            entity.NUMPROTOCOLLO,
            entity.NUMARCHIVIO,
            entity.NOMEARCHIVIO,
            entity.STATO,
            entity.COMUNI_ASSOCIATI
          };
      }
    }

    /// <summary>
    /// Popola un'entità partendo dai valori ottenuti da una query
    /// </summary>
    /// <param name="values">I valori letti dal database</param>
    /// <returns>L'entità popolata</returns>
    protected override PAT PrepareEntity(dynamic values)
    {
      PAT entity = new PAT()
      {
        ID = values.ID,
        NOME = values.NOME,
        DESCRIZIONE = values.DESCRIZIONE,
        NUMPROTOCOLLO = values.NUMPROTOCOLLO,
        NUMARCHIVIO = values.NUMARCHIVIO,
        NOMEARCHIVIO = values.NOMEARCHIVIO,
        STATO = ObjectCopier.IntIfNull(values.STATO, 0),
        COMUNI_ASSOCIATI = values.COMUNI_ASSOCIATI
      };

      return entity;
    }
  }
}
