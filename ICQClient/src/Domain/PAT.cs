/*
 * Holds a PAT record on top of BaseType: name, description, protocol and archive numbers, an
 * integer state and associated comuni kept as one string.
 */
namespace ICQClient.Domain
{
    public class PAT : BaseType
    {
        virtual public string NOME { get; set; }
        virtual public string DESCRIZIONE { get; set; }
        virtual public string NUMPROTOCOLLO { get; set; }
        virtual public string NUMARCHIVIO { get; set; }
        virtual public string NOMEARCHIVIO { get; set; }
        virtual public int STATO { get; set; }
        virtual public string COMUNI_ASSOCIATI { get; set; }

    }
}
