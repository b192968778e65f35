/*
 * Describes one configured feature: its parent, type, revision, naming and descriptive text. It
 * also has a numeric STATUS and a set of separate boolean mode and flag properties. It inherits
 * ID, FEATUREID, ORDER and LOCKED through BaseCfg.
 */
namespace ICQClient.Domain
{
    public class CfgFeature : BaseCfg
    {
        //eredita ID Rows
        public virtual int PARENTID { get; set; }
        public virtual int FEATURETYPE { get; set; }
        public virtual int REVISION { get; set; }
        public virtual string FEATURENAME { get; set; }
        //Feature Class 
        public virtual string FEATURECLASS { get; set; }
        //Feature Descrizione classe
        public virtual string FEATUREDESCR { get; set; }
        //Tipologia di Base 
        public virtual string TYPEOFBASE { get; set; }
        //Numero Identificativo
        public virtual string NUMERO { get; set; }
        //Nome Identificativo
        public virtual string NAME { get; set; }
        //Note Utente
        public virtual string NOTE { get; set; }
        //ModeFlags
        public virtual int STATUS { get; set; }
        /// <summary>
        /// The MODE_ properties are independent booleans, and nothing here keeps them mutually
        /// exclusive, so any combination can be set.
        /// </summary>
        public virtual bool MODE_MUSTBEPRESENT { get; set; }
        public virtual bool MODE_OPTIONAL { get; set; }
        public virtual bool MODE_DONOTIMPORT { get; set; }
        public virtual bool FLAGS_CHECKONLY { get; set; }
        public virtual bool FLAGS_CANHAVEEXTRAFIELDS { get; set; }
        public virtual bool FLAGS_OBSOLETE { get; set; }
        public virtual bool FLAGS_NAMEOUTOFSPECS { get; set; }
        public virtual bool FLAGS_IGNOREFEATURE { get; set; }
        public virtual bool FLAGS_NOMETADATA { get; set; }
        public virtual bool FLAGS_NOSUMMARYINFO { get; set; }
        public virtual bool FLAGS_MUSTBETYPED { get; set; }
    }
}
