/*
 * Holds a single error entry: nine numeric codes stored as long, plus a text description.
 * RepGenericDao writes these ten properties to REPGENERIC in this order and reads them back
 * together with the inherited ID.
 */
using System.Data.SQLite;

namespace ICQClient.Domain
{
    public class RepGeneric : BaseType
    {
        public virtual long ERRORID { get; set; }

        public virtual long FACILITY { get; set; }

        public virtual long SEVERITY { get; set; }

        public virtual long FILETYPE { get; set; }

        public virtual long ERRORTYPE { get; set; }

        public virtual long SOURCEID { get; set; }

        public virtual long OBJECTTYPE { get; set; }

        public virtual long OBJECTID { get; set; }

        public virtual long OBJECTNUM { get; set; }

        public virtual string DESCRIPTION { get; set; }
    }
}
