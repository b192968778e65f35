/*
 * Integer keys that select which SQLite database file a connection uses.
 */
namespace ICQClient
{
    class DBIdentifier
    {
        public const int DB_MAIN = 0;
        public const int DB_REPORT_EMPTY = 1;
        public const int DB_REPORT = 10;
    }
}
