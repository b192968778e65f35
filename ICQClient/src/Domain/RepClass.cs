/*
 * Holds one report row per feature class on top of BaseType. It has identifying and descriptive
 * fields, a severity and a total error count, counters for each error kind, and a set of flags and
 * BAD_* fields. Nothing here computes or checks any of these values; callers fill them in.
 */
using System.Data.SQLite;

namespace ICQClient.Domain
{
    public class RepClass : BaseType
    {
        /// <summary>
        /// FEATUREID and FEATURENAME identify the feature class this row reports on.
        /// </summary>
        public virtual long FEATUREID { get; set; }
        public virtual string FEATURENAME { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual string COMPETENZA { get; set; }
        public virtual long SEVERITY { get; set; }
        /// <summary>
        /// ERRORSCOUNT is a separate field, and nothing in this class keeps it equal to the sum of
        /// the per-kind ERROR_ counters below.
        /// </summary>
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
        public virtual long ERROR_ERR_VALPRED { get; set; }
        public virtual long ERROR_ERR_DOM { get; set; }
        public virtual long ERROR_NO_FIELD { get; set; }
        public virtual long ERROR_RR_POSIZIONE { get; set; }
        public virtual long ERROR_NULL_VALDOM { get; set; }
        /// <summary>
        /// The ten counters ERROR_XML_ERR_00 through ERROR_XML_ERR_09 are numbered slots with no
        /// further meaning given in this class.
        /// </summary>
        public virtual long ERROR_XML_ERR_00 { get; set; }
        public virtual long ERROR_XML_ERR_01 { get; set; }
        public virtual long ERROR_XML_ERR_02 { get; set; }
        public virtual long ERROR_XML_ERR_03 { get; set; }
        public virtual long ERROR_XML_ERR_04 { get; set; }
        public virtual long ERROR_XML_ERR_05 { get; set; }
        public virtual long ERROR_XML_ERR_06 { get; set; }
        public virtual long ERROR_XML_ERR_07 { get; set; }
        public virtual long ERROR_XML_ERR_08 { get; set; }
        public virtual long ERROR_XML_ERR_09 { get; set; }
        public virtual long ERROR_CONFIGURATION { get; set; }
        /// <summary>
        /// The flag group mixes types. NO_COOR, NO_SHP, BAD_NAME, BAD_GEOMETRY and NO_METADATA are
        /// booleans, BAD_PATH is a string, and BAD_FIELDS, BAD_VALUES, BAD_METADATA and
        /// OTHER_ERRORS are counts.
        /// </summary>
        public virtual bool NO_COOR { get; set; }
        public virtual bool NO_SHP { get; set; }
        public virtual string BAD_PATH { get; set; }
        public virtual bool BAD_NAME { get; set; }
        public virtual long BAD_FIELDS { get; set; }
        public virtual long BAD_VALUES { get; set; }
        public virtual bool BAD_GEOMETRY { get; set; }
        public virtual bool NO_METADATA { get; set; }
        public virtual long BAD_METADATA { get; set; }
        public virtual long OTHER_ERRORS { get; set; }
    }
}
