/*
 * Answers GET with the license type from License.GetLicense, wrapped in a LicenseResult whose
 * success flag is set to true whatever value comes back.
 */
using System.Net.Http;
using System.Web.Http;
using System.Dynamic;
using Dapper;

using ICQClient.Domain;

namespace ICQClient.Controllers
{
    public class LicenseResult
    {
        public string licensetype { get; set; }

        public bool success { get; set; }
    }

    /*
    *   Controller per lettura licenza prodotto
    */
    public class LicenseController : ApiController
    {
        public LicenseResult Get()
        {
            LicenseResult lr = new LicenseResult();

            lr.success = true;
            lr.licensetype = License.GetLicense();

            return lr;
        }

    }
}
