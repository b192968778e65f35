/*
 * Asks the native wrapper for the license stored in License.xml under the configured license
 * folder and turns its type into one of the string constants. A temporary ICQWrapper is
 * initialized, pointed at that file, queried and finalized inside one using block. Any exception
 * there is swallowed, which leaves the license null and the result NOLICENSE. As a side effect,
 * the license type and certification level are copied into ProgramDefinitions, where Program reads
 * them to gate plan folders and certification export.
 */
using System;
using BrideRo;
using BrideRo.Classes;

namespace ICQClient
{
    class License
    {
        public const string ESSENTIALLICENSE = "essentials";
        public const string ADVANTAGELICENSE = "advantage";
        public const string INTERNALLICENSE = "internal";
        public const string NOLICENSE = "no_license";
        public const string LICENSEEXPIRED = "license_expired";

        internal static string GetLicense()
        {
            string rx = NOLICENSE;
            string configPath = System.Configuration.ConfigurationManager.AppSettings["ICQLicensePath"];
            if (string.IsNullOrEmpty(configPath))
            {
                configPath = ProgramDefinitions.ICQConfigPath_Default;
            }
            configPath += @"\License.xml";

            ICQLicense iql = null;
            using (ICQWrapper icqw = new ICQWrapper())
            {
                try
                {
                    icqw.Initialize();
                    icqw.SetPATConfigOverride(configPath);
                    icqw.GetLicense(ref iql);
                }
                catch (Exception)
                {
                }
                finally
                {
                    icqw.Finalize();
                }

            }
            // The while loop runs at most once and is left by break, so it works as an ordered if
            // chain. A zero type wins over expiry, and expiry wins over any known type, so an
            // expired 0x02 license yields LICENSEEXPIRED. An unknown nonzero type falls through
            // and returns NOLICENSE.
            while (iql != null)
            {
                ProgramDefinitions.ICQLicenseType = iql.licenseType;
                ProgramDefinitions.ICQLicenseCert = iql.licenseCert;

                if (iql.licenseType == 0x00000000)
                {
                    rx = NOLICENSE;
                    break;
                }
                if (iql.licenseExpired == true)
                {
                    rx = LICENSEEXPIRED;
                    break;
                }
                if (iql.licenseType == 0x00000010)
                {
                    rx = INTERNALLICENSE;
                    break;
                }
                if (iql.licenseType == 0x00000002)
                {
                    rx = ADVANTAGELICENSE;
                    break;
                }
                if (iql.licenseType == 0x00000001)
                {
                    rx = ESSENTIALLICENSE;
                    break;
                }
                break;
            }
            return rx;
        }
    }
}
