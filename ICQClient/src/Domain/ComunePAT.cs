/*
 * Pairs two Int64 identifiers, IDCOMUNE and IDPAT, on a BaseType.
 */
using ICQClient.Classes;
using System;

namespace ICQClient.Domain
{
    public class ComunePAT : BaseType
    {
        public virtual Int64 IDCOMUNE { get; set; }
        public virtual Int64 IDPAT { get; set; }        
    }
}
