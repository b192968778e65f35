namespace ICQClient.Domain
{
    /// <summary>
    /// Comune vettoriale utilizzato per le analisi in ICQ
    /// </summary>
    public class Comune : BaseType
    {

        /// <summary>
        /// Municipality name, province, code and ISTAT code as stored text.
        /// </summary>
        virtual public string NOME { get; set; }
        virtual public string PROVINCIA { get; set; }
        virtual public string CODICE { get; set; }
        virtual public string ISTAT { get; set; }
        /// <summary>
        /// Links the municipality to a PAT record by its numeric id.
        /// </summary>
        virtual public long IDPAT { get; set; }
        virtual public string ASSOCIATO { get; set; }

    }
}
