/*
 * Adds feature id, manual ordering and lock fields to the ID-bearing base type.
 */
namespace ICQClient.Domain
{
    public class BaseCfg : BaseType
    {
        public virtual int FEATUREID { get; set; }
        //Ordinamento manuale
        public virtual int ORDER { get; set; }
        public virtual int LOCKED { get; set; }
    }
}
