/*
 * Integer state constants spaced with gaps: 0, 1, 10, 99 and 100.
 */
namespace ICQClient.Domain
{
    public class PATSTATO
    {
        public const int SCONOSCIUTO = 0;
        
        public const int PREPARATO = 1;

        public const int DACONTROLLARE = 10;
        
        public const int NONCONFORME = 99;
        
        public const int CONFORME = 100;
    }
}
