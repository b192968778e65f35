/*
 * Holds one selectable value of a configuration feature field, with its name, value, description,
 * a filter field and value pair, and flags for default, selection validity and single-value
 * domain.
 */
using ICQClient.Classes;
using System;

namespace ICQClient.Domain
{
    public class CfgFeatureFieldValue : BaseCfg
    {
        public virtual int FIELDID { get; set; }
        public virtual String FIELDNAME { get; set; }
        public virtual String FIELDVALUE { get; set; }
        public virtual String FIELDDESCR { get; set; }
        public virtual String FILTERFIELD { get; set; }
        public virtual String FILTERVALUE { get; set; }
        /// <summary>
        /// Unlike the properties above, these four flags are not virtual.
        /// </summary>
        public Boolean FLAGS_DEFAULT { get; set; }
        public Boolean FLAGS_NOTVALIDFORSELECTION { get; set; }
        public Boolean FLAGS_DONOTALLOWSELECTION { get; set; }
        public Boolean DOMAIN_SINGLEVALUE { get; set; }        
    }
}
