/*
 * Holds one field definition of a configuration feature: its identity, name, value and descriptive
 * text, a numeric type and size, and boolean flags for null, empty and size rules, key role, combo
 * and formula modes, optionality and ordering, plus an integer KEYUSERDEFINEDVALUE.
 */
using ICQClient.Classes;
using System;

namespace ICQClient.Domain
{
    public class CfgFeatureField : BaseCfg
    {
        public virtual int FIELDID { get; set; }
        public virtual String FIELDNAME { get; set; }
        public virtual String FIELDVALUE { get; set; }
        public virtual String FIELDDESCR { get; set; }
        public virtual String FIELDNOTE { get; set; }
        public virtual Int32 FIELDTYPE { get; set; }
        /// <summary>
        /// FIELDSIZE is a Double, so it can hold a non-integer size.
        /// </summary>
        public virtual Double FIELDSIZE { get; set; }        
        public virtual Boolean VALUE_CANBENULL { get; set; }
        public virtual Boolean VALUE_CANBEEMPTY { get; set; }
        public virtual Boolean VALUE_ALLOWANYSIZE { get; set; }
        public virtual Boolean TYPE_KEYFIELD { get; set; }
        public virtual Boolean MODE_COMBO { get; set; }
        public virtual Boolean MODE_FORMULA { get; set; }
        public virtual Boolean FLAGS_OPTIONAL { get; set; }
        public virtual Boolean FLAGS_MUSTBEINORDER { get; set; }
        public virtual Int32 KEYUSERDEFINEDVALUE { get; set; }
    }
}
