/*
 * Maps RepFile entities to and from rows of the REPFILE SQLite table through the ICQDao base
 * class. The constructor passes the connection to the base and sets the table name.
 * PrepareNamesAndValues supplies a comma-separated column list and an anonymous object holding the
 * matching values. PrepareEntity builds a RepFile back from a dynamic row.
 */
using System.Data.SQLite;
using ICQClient.Classes;

namespace ICQClient.Domain.Dao
{
  public class RepFileDao : ICQDao<RepFile>
  {
    public RepFileDao(SQLiteConnection connection)
      : base(connection)
    {
      m_tableName = "REPFILE";
    }

    protected override void PrepareNamesAndValues(RepFile entity, ref string names, ref object values)
    {
        // The anonymous object below has one property per column, with the same names in the same
        // order, so adding a column means changing both; ID is not listed here.
        names = "FILEPATH,FILENAME,FEATUREID,FEATURENAME,DESCRIPTION,ERRORSCOUNT,ERROR_GENERIC,ERROR_CTRL_NOME,ERROR_CTRL_PATH,ERROR_ERR_COD_GRP,ERROR_ERR_COD_MAT,ERROR_ERR_COD_TEMA,ERROR_ERR_COD_CLASSE,ERROR_ERR_COD_PRIMIT,ERROR_ERR_TIPOLOGIA,ERROR_NO_COOR,ERROR_NO_DATO,ERROR_NO_METADATO,COMPETENZA";
        // With a null entity only names is set, and values keeps whatever the caller passed in.
        if (entity != null)
            values = new
            {
                entity.FILEPATH,
                entity.FILENAME,
                entity.FEATUREID,
                entity.FEATURENAME,
                entity.DESCRIPTION,
                entity.ERRORSCOUNT,
                entity.ERROR_GENERIC,
                entity.ERROR_CTRL_NOME,
                entity.ERROR_CTRL_PATH,
                entity.ERROR_ERR_COD_GRP,
                entity.ERROR_ERR_COD_MAT,
                entity.ERROR_ERR_COD_TEMA,
                entity.ERROR_ERR_COD_CLASSE,
                entity.ERROR_ERR_COD_PRIMIT,
                entity.ERROR_ERR_TIPOLOGIA,
                entity.ERROR_NO_COOR,
                entity.ERROR_NO_DATO,
                entity.ERROR_NO_METADATO,
                entity.COMPETENZA
            };
    }

    protected override RepFile PrepareEntity(dynamic values)
    {
        RepFile r = new RepFile();
        // ID is read back from the row, though PrepareNamesAndValues never writes it.
        r.ID = values.ID;
        r.FILEPATH = values.FILEPATH;
        r.FILENAME = values.FILENAME;
        r.FEATUREID = values.FEATUREID;
        r.FEATURENAME = values.FEATURENAME;
        r.DESCRIPTION = values.DESCRIPTION;
        r.ERRORSCOUNT = values.ERRORSCOUNT;
        r.ERROR_GENERIC = values.ERROR_GENERIC;
        r.ERROR_CTRL_NOME = values.ERROR_CTRL_NOME;
        r.ERROR_CTRL_PATH = values.ERROR_CTRL_PATH;
        r.ERROR_ERR_COD_GRP = values.ERROR_ERR_COD_GRP;
        r.ERROR_ERR_COD_MAT = values.ERROR_ERR_COD_MAT;
        r.ERROR_ERR_COD_TEMA = values.ERROR_ERR_COD_TEMA;
        r.ERROR_ERR_COD_CLASSE = values.ERROR_ERR_COD_CLASSE;
        r.ERROR_ERR_COD_PRIMIT = values.ERROR_ERR_COD_PRIMIT;
        r.ERROR_ERR_TIPOLOGIA = values.ERROR_ERR_TIPOLOGIA;
        r.ERROR_NO_COOR = values.ERROR_NO_COOR;
        r.ERROR_NO_DATO = values.ERROR_NO_DATO;
        r.ERROR_NO_METADATO = values.ERROR_NO_METADATO;
        // These four fields are not in the column list written above; they go through ObjectCopier
        // helpers with fallbacks of 0 and false instead of being assigned directly.
        r.ERRORI_FS = ObjectCopier.LongIfNull(values.ERRORI_FS, 0);
        r.NO_COOR = ObjectCopier.BoolIfNull(values.NO_COOR, false);
        r.NO_DATO = ObjectCopier.BoolIfNull(values.NO_DATO, false);
        r.NO_METADATO = ObjectCopier.BoolIfNull(values.NO_METADATO, false);
        r.COMPETENZA = values.COMPETENZA;
        return r;
    }
  }
}
