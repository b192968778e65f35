/*
 * Holds one report row per file on top of BaseType. It has the file path and name, feature
 * details, severity, a total error count, a subset of the per-kind counters used by RepClass plus
 * ERRORI_FS, and three boolean flags.
 */
using System.Data.SQLite;

namespace ICQClient.Domain
{
    public class RepFile : BaseType
    {
        public virtual string FILEPATH { get; set; }
        public virtual string FILENAME { get; set; }
        public virtual long FEATUREID { get; set; }
        public virtual string FEATURENAME { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual string COMPETENZA { get; set; }
        public virtual long SEVERITY { get; set; }
        public virtual long ERRORSCOUNT { get; set; }
        public virtual long ERROR_GENERIC { get; set; }
        public virtual long ERROR_CTRL_NOME { get; set; }
        public virtual long ERROR_CTRL_PATH { get; set; }
        public virtual long ERROR_ERR_COD_GRP { get; set; }
        public virtual long ERROR_ERR_COD_MAT { get; set; }
        public virtual long ERROR_ERR_COD_TEMA { get; set; }
        public virtual long ERROR_ERR_COD_CLASSE { get; set; }
        public virtual long ERROR_ERR_COD_PRIMIT { get; set; }
        public virtual long ERROR_ERR_TIPOLOGIA { get; set; }
        public virtual long ERROR_NO_COOR { get; set; }
        public virtual long ERROR_NO_DATO { get; set; }
        public virtual long ERROR_NO_METADATO { get; set; }
        public virtual long ERRORI_FS { get; set; }
        /// <summary>
        /// These booleans are stored apart from the ERROR_NO_COOR, ERROR_NO_DATO and
        /// ERROR_NO_METADATO counters. This class does not derive one from the other.
        /// </summary>
        public virtual bool NO_COOR { get; set; }
        public virtual bool NO_DATO { get; set; }
        public virtual bool NO_METADATO { get; set; }
    }
}
