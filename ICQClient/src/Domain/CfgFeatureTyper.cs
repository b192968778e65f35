/*
 * Plain configuration record extending BaseCfg: a revision number, four numbered string type/value
 * pairs, and type, number, name and note strings, all virtual auto-properties with no logic or
 * validation.
 */
using ICQClient.Classes;
using System;

namespace ICQClient.Domain
{
    /// <summary>
    /// The four FIELDTYPEOFn/FIELDVALUEn pairs are numbered slots, kept as separate properties
    /// rather than a collection.
    /// </summary>
    public class CfgFeatureTyper : BaseCfg
    {
        public virtual Int32 REVISION { get; set; }

        /// <summary>
        /// Each FIELDTYPEOFn pairs with the FIELDVALUEn after it, and nothing here checks that both
        /// halves of a pair are set.
        /// </summary>
        public virtual String FIELDTYPEOF1 { get; set; }
        public virtual String FIELDVALUE1 { get; set; }

        public virtual String FIELDTYPEOF2 { get; set; }
        public virtual String FIELDVALUE2 { get; set; }

        public virtual String FIELDTYPEOF3 { get; set; }
        public virtual String FIELDVALUE3 { get; set; }

        public virtual String FIELDTYPEOF4 { get; set; }
        public virtual String FIELDVALUE4 { get; set; }

        public virtual String TYPEOF { get; set; }
        public virtual String NUMERO { get; set; }
        public virtual String NAME { get; set; }
        public virtual String NOTE { get; set; }  
    }
}
