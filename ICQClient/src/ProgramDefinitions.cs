/*
 * Holds the default folder layout and the license values. Each default path is recomputed on every
 * read from the current working directory, so changing that directory moves them all, and every
 * setter discards its value. For example, with C:\App as working directory, ICQConfigPath_Default
 * is C:\App\Config and ICQCachePath_Default is C:\App\Web\Cache. The license type and
 * certification level start at 0, are filled by License.GetLicense and are read by Program.
 */
using BrideRo;
using System.IO;

namespace ICQClient
{
    public class ProgramDefinitions
    {
        /// <summary>
        /// Program's switches read this field directly, and other code reads it through
        /// ICQLicenseType; both name the same value.
        /// </summary>
        internal static int m_ICQLicenseType = 0;
        internal static int m_ICQLicenseCert = 0;

        /// <summary>
        /// Directory.GetCurrentDirectory is read on every access, so every other default path
        /// follows it.
        /// </summary>
        internal static string ICQRootPath_Default { get { 
            string pathRoot = Directory.GetCurrentDirectory();

            return pathRoot;
                                                 }
                                               set { }
        }

        internal static string ICQLogPath_Default { 
            get {
            string logPath = Path.Combine(ICQRootPath_Default, @"Log");
            return logPath;
            }
            set { }
        }

        internal static string ICQConfigPath_Default { 
            get {
            string configPath = Path.Combine(ICQRootPath_Default, @"Config");
            return configPath;
                }
            set { }
        }


        internal static string ICQDBPath_Default
        {
            get {
            string dbPath = Path.Combine(ICQRootPath_Default, @"Db");
            return dbPath;
            }
            set { }
        }

        internal static string ICQReportPath_Default
        {
            get
            {
                string dbPath = Path.Combine(ICQRootPath_Default, @"Report");
                return dbPath;
            }
            set { }
        }

        internal static string ICQCachePath_Default
        {
            get
            {
                string cachePath = Path.Combine(ICQRootPath_Default, @"Web\Cache");
                return cachePath;
            }
            set { }
        }

        internal static string ICQArchivePath_Default
        {
            get
            {
                string archivePath = Path.Combine(ICQRootPath_Default, @"Archive");
                return archivePath;
            }
            set { }
        }

        static ProgramDefinitions()
        {
        }

        internal static int ICQLicenseType { get { return m_ICQLicenseType; }
                                             set { m_ICQLicenseType = value; }
        }

        internal static int ICQLicenseCert { get { return m_ICQLicenseCert; }
                                             set { m_ICQLicenseCert = value; }
        }

    }
}
