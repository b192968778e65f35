/*
 * Resolves SQLite database file paths from application settings and creates connections to them.
 * GetDBSqlConnection asks GetDBFilePath for the location. For the report database, it first copies
 * the empty report template there if no file exists yet. Both configured directories fall back to
 * ProgramDefinitions defaults when the setting is missing or empty.
 */
using System.Configuration;
using System.Data.SQLite;
using System.IO;

namespace ICQClient
{
    class DbCheckAndCreate
    {
        public static SQLiteConnection GetMainSqlConnection()
        {
            return GetDBSqlConnection(DBIdentifier.DB_MAIN);
        }


        public static SQLiteConnection GetDBSqlConnection(int dbIdentifier)
        {
            string dbFilePath = "";
            dbFilePath = GetDBFilePath(dbIdentifier);

            // The template lives in the main database directory, while the target path includes
            // the active subdirectory, so each subdirectory gets its own copy on first use.
            // File.Copy throws if the template is absent.
            if (dbIdentifier == DBIdentifier.DB_REPORT && !File.Exists(dbFilePath))
            {
                /** COPY empty report.sqlite on first access !!! */
                var emptyReportFilePath = GetDBFilePath(DBIdentifier.DB_REPORT_EMPTY);
                var dirReport = Path.GetDirectoryName(dbFilePath);
                if (!Directory.Exists(dirReport))
                {
                    Directory.CreateDirectory(dirReport);
                }

                File.Copy(emptyReportFilePath, dbFilePath);
            }

            // The connection is only constructed here, not opened, so callers must open it before
            // use.
            return new SQLiteConnection("URI=File:" + dbFilePath);
        }

        public static string GetDBFilePath(int dbIdentifier)
        {
            string path = "";
            string filename = "";
            string dbFilePath = "";
            string subDirValue;
            switch (dbIdentifier)
            {
                case DBIdentifier.DB_MAIN:
                    path = ConfigurationManager.AppSettings["ICQDBPath"];
                    if (string.IsNullOrEmpty(path)) path = ProgramDefinitions.ICQDBPath_Default;
                    filename = "main.sqlite";
                    dbFilePath = Path.Combine(path, filename);
                    break;
                case DBIdentifier.DB_REPORT_EMPTY:
                    path = ConfigurationManager.AppSettings["ICQDBPath"];
                    if (string.IsNullOrEmpty(path)) path = ProgramDefinitions.ICQDBPath_Default;
                    filename = "report.sqlite";
                    dbFilePath = Path.Combine(path, filename);
                    break;
                case DBIdentifier.DB_REPORT:
                    path = ConfigurationManager.AppSettings["ICQReportPath"];
                    if (string.IsNullOrEmpty(path)) path = ProgramDefinitions.ICQReportPath_Default;
                    // With ICQReportPath R and active subdirectory S this gives R/S/report.sqlite.
                    // An empty subdirectory gives R/report.sqlite instead.
                    subDirValue = Program.PAT_GetActiveSubDir();
                    if (!string.IsNullOrEmpty(subDirValue))
                    {
                        path = Path.Combine(path, subDirValue);
                    }
                    filename = "report.sqlite";
                    dbFilePath = Path.Combine(path, filename);
                    break;
            }
            // An identifier that matches no case returns an empty string.
            return dbFilePath;
        }
    }
}
