/*
 * Maps RepClass objects to and from rows of the REPCLASS SQLite table for the ICQDao base class.
 * The constructor picks the table name. PrepareNamesAndValues turns an entity into a
 * comma-separated column list plus an anonymous object of matching values for writing.
 * PrepareEntity goes the other way, building a RepClass from a dynamic row. The read side covers
 * more columns than the write side: ID and the NO_COOR through OTHER_ERRORS group are read but
 * never written here.
 */
using ICQClient.Classes;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    /// <summary>
    /// Classe Data Access Object per l'entità RepClass.
    /// </summary>
    public class RepClassDao : ICQDao<RepClass>
    {
        /// <summary>
        /// Costruttore.
        /// </summary>
        /// <param name="connection">l'istanza della connessione.</param>
        public RepClassDao(SQLiteConnection connection) : base(connection)
        {
            // The base constructor runs before this assignment, so the table name is only set once
            // base construction has finished.
            this.m_tableName = "REPCLASS";
        }

        /// <summary>
        /// Metodo di “preparazione” dei nomi e dei relativi valori da passare alla query
        /// </summary>
        /// <param name="entity">l’entità da inserire o aggiornare</param>
        /// <param name="names">stringa costituita dalla lista dei campi da inserire o aggiornare (separati dal carattere ‘,’)</param>
        /// <param name="values">anonymous object costituito da { nomeCampo1 = valoreCampo1, nomeCampo2 = valoreCampo2, ...}</param>
        protected override void PrepareNamesAndValues(RepClass entity, ref string names, ref object values)
        {
            // Each of the 33 names here has an anonymous-object property of the same spelling, in
            // the same order, below. Adding or renaming a column means editing both places. ID is
            // not in the list, so inserts and updates built from it never set ID.
            names = "FEATUREID,FEATURENAME,DESCRIPTION,ERRORSCOUNT,ERROR_GENERIC,ERROR_CTRL_NOME,ERROR_CTRL_PATH,ERROR_ERR_COD_GRP,ERROR_ERR_COD_MAT,ERROR_ERR_COD_TEMA,ERROR_ERR_COD_CLASSE,ERROR_ERR_COD_PRIMIT,ERROR_ERR_TIPOLOGIA,ERROR_NO_COOR,ERROR_NO_DATO,ERROR_NO_METADATO,ERROR_ERR_VALPRED,ERROR_ERR_DOM,ERROR_NO_FIELD,ERROR_RR_POSIZIONE,ERROR_NULL_VALDOM,ERROR_XML_ERR_00,ERROR_XML_ERR_01,ERROR_XML_ERR_02,ERROR_XML_ERR_03,ERROR_XML_ERR_04,ERROR_XML_ERR_05,ERROR_XML_ERR_06,ERROR_XML_ERR_07,ERROR_XML_ERR_08,ERROR_XML_ERR_09,ERROR_CONFIGURATION,COMPETENZA";
            // With a null entity, names is still filled but values keeps whatever the caller
            // passed in by ref.
            if (entity != null)
                values = new { FEATUREID = entity.FEATUREID, FEATURENAME = entity.FEATURENAME, DESCRIPTION = entity.DESCRIPTION, ERRORSCOUNT = entity.ERRORSCOUNT, ERROR_GENERIC = entity.ERROR_GENERIC, ERROR_CTRL_NOME = entity.ERROR_CTRL_NOME, ERROR_CTRL_PATH = entity.ERROR_CTRL_PATH, ERROR_ERR_COD_GRP = entity.ERROR_ERR_COD_GRP, ERROR_ERR_COD_MAT = entity.ERROR_ERR_COD_MAT, ERROR_ERR_COD_TEMA = entity.ERROR_ERR_COD_TEMA, ERROR_ERR_COD_CLASSE = entity.ERROR_ERR_COD_CLASSE, ERROR_ERR_COD_PRIMIT = entity.ERROR_ERR_COD_PRIMIT, ERROR_ERR_TIPOLOGIA = entity.ERROR_ERR_TIPOLOGIA, ERROR_NO_COOR = entity.ERROR_NO_COOR, ERROR_NO_DATO = entity.ERROR_NO_DATO, ERROR_NO_METADATO = entity.ERROR_NO_METADATO, ERROR_ERR_VALPRED = entity.ERROR_ERR_VALPRED, ERROR_ERR_DOM = entity.ERROR_ERR_DOM, ERROR_NO_FIELD = entity.ERROR_NO_FIELD, ERROR_RR_POSIZIONE = entity.ERROR_RR_POSIZIONE, ERROR_NULL_VALDOM = entity.ERROR_NULL_VALDOM, ERROR_XML_ERR_00 = entity.ERROR_XML_ERR_00, ERROR_XML_ERR_01 = entity.ERROR_XML_ERR_01, ERROR_XML_ERR_02 = entity.ERROR_XML_ERR_02, ERROR_XML_ERR_03 = entity.ERROR_XML_ERR_03, ERROR_XML_ERR_04 = entity.ERROR_XML_ERR_04, ERROR_XML_ERR_05 = entity.ERROR_XML_ERR_05, ERROR_XML_ERR_06 = entity.ERROR_XML_ERR_06, ERROR_XML_ERR_07 = entity.ERROR_XML_ERR_07, ERROR_XML_ERR_08 = entity.ERROR_XML_ERR_08, ERROR_XML_ERR_09 = entity.ERROR_XML_ERR_09, ERROR_CONFIGURATION = entity.ERROR_CONFIGURATION, COMPETENZA = entity.COMPETENZA };
        }

        /// <summary>
        /// Metodo di creazione di un’entità a partire dai valori letti
        /// </summary>
        /// <param name="values">oggetto contenente i valori dell’entità</param>
        /// <returns>un’istanza della classe dell’entità popolata con i valori letti</returns>
        protected override RepClass PrepareEntity(dynamic values)
        {
            // Fields are filled one column at a time from the dynamic row. A column missing from
            // the row makes the member access fail at run time rather than leaving the field at
            // its default.
            RepClass repClass = new RepClass();
            // ID is read back here even though PrepareNamesAndValues never writes it.
            repClass.ID = (long)values.ID;
            // The long casts on the dynamic values fail at run time when the column holds null,
            // because null has no conversion to long. Every counter from here to
            // ERROR_CONFIGURATION therefore needs a non-null value in the row.
            repClass.FEATUREID = (long)values.FEATUREID;
            // String casts accept null, so a null FEATURENAME, DESCRIPTION, COMPETENZA or BAD_PATH
            // comes through as a null reference.
            repClass.FEATURENAME = (string)values.FEATURENAME;
            repClass.DESCRIPTION = (string)values.DESCRIPTION;
            repClass.ERRORSCOUNT = (long)values.ERRORSCOUNT;
            repClass.ERROR_GENERIC = (long)values.ERROR_GENERIC;
            repClass.ERROR_CTRL_NOME = (long)values.ERROR_CTRL_NOME;
            repClass.ERROR_CTRL_PATH = (long)values.ERROR_CTRL_PATH;
            repClass.ERROR_ERR_COD_GRP = (long)values.ERROR_ERR_COD_GRP;
            repClass.ERROR_ERR_COD_MAT = (long)values.ERROR_ERR_COD_MAT;
            repClass.ERROR_ERR_COD_TEMA = (long)values.ERROR_ERR_COD_TEMA;
            repClass.ERROR_ERR_COD_CLASSE = (long)values.ERROR_ERR_COD_CLASSE;
            repClass.ERROR_ERR_COD_PRIMIT = (long)values.ERROR_ERR_COD_PRIMIT;
            repClass.ERROR_ERR_TIPOLOGIA = (long)values.ERROR_ERR_TIPOLOGIA;
            repClass.ERROR_NO_COOR = (long)values.ERROR_NO_COOR;
            repClass.ERROR_NO_DATO = (long)values.ERROR_NO_DATO;
            repClass.ERROR_NO_METADATO = (long)values.ERROR_NO_METADATO;
            repClass.ERROR_ERR_VALPRED = (long)values.ERROR_ERR_VALPRED;
            repClass.ERROR_ERR_DOM = (long)values.ERROR_ERR_DOM;
            repClass.ERROR_NO_FIELD = (long)values.ERROR_NO_FIELD;
            repClass.ERROR_RR_POSIZIONE = (long)values.ERROR_RR_POSIZIONE;
            repClass.ERROR_NULL_VALDOM = (long)values.ERROR_NULL_VALDOM;
            repClass.ERROR_XML_ERR_00 = (long)values.ERROR_XML_ERR_00;
            repClass.ERROR_XML_ERR_01 = (long)values.ERROR_XML_ERR_01;
            repClass.ERROR_XML_ERR_02 = (long)values.ERROR_XML_ERR_02;
            repClass.ERROR_XML_ERR_03 = (long)values.ERROR_XML_ERR_03;
            repClass.ERROR_XML_ERR_04 = (long)values.ERROR_XML_ERR_04;
            repClass.ERROR_XML_ERR_05 = (long)values.ERROR_XML_ERR_05;
            repClass.ERROR_XML_ERR_06 = (long)values.ERROR_XML_ERR_06;
            repClass.ERROR_XML_ERR_07 = (long)values.ERROR_XML_ERR_07;
            repClass.ERROR_XML_ERR_08 = (long)values.ERROR_XML_ERR_08;
            repClass.ERROR_XML_ERR_09 = (long)values.ERROR_XML_ERR_09;
            repClass.ERROR_CONFIGURATION = (long)values.ERROR_CONFIGURATION;
            // COMPETENZA is the last column shared with the write list. Everything below is read
            // only.
            repClass.COMPETENZA = (string)values.COMPETENZA;
            // These extra columns go through ObjectCopier helpers with a fallback argument instead
            // of a direct cast. The fallback is false for the flag-like ones and 0 for the
            // counters, unlike the long casts above.
            repClass.NO_COOR = ObjectCopier.BoolIfNull(values.NO_COOR, false);
            repClass.NO_SHP = ObjectCopier.BoolIfNull(values.NO_SHP, false);
            // BAD_PATH is the only column in this group cast directly, so a null there stays null.
            repClass.BAD_PATH = (string)values.BAD_PATH;
            repClass.BAD_NAME = ObjectCopier.BoolIfNull(values.BAD_NAME, false);
            // BAD_FIELDS, BAD_VALUES, BAD_METADATA and OTHER_ERRORS use the long helper with
            // fallback 0. For example, a row whose BAD_FIELDS is null is passed to LongIfNull
            // along with 0.
            repClass.BAD_FIELDS = ObjectCopier.LongIfNull(values.BAD_FIELDS, 0);
            repClass.BAD_VALUES = ObjectCopier.LongIfNull(values.BAD_VALUES, 0);
            repClass.BAD_GEOMETRY = ObjectCopier.BoolIfNull(values.BAD_GEOMETRY, false);
            repClass.NO_METADATA = ObjectCopier.BoolIfNull(values.NO_METADATA, false);
            repClass.BAD_METADATA = ObjectCopier.LongIfNull(values.BAD_METADATA, 0);
            repClass.OTHER_ERRORS = ObjectCopier.LongIfNull(values.OTHER_ERRORS, 0);
            // The returned entity is a new instance on each call, so no state is shared between
            // rows.
            return repClass;
        }
    }
}
