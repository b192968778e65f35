/*
 * Hands the inherited configuration controller a CfgFeatureDao over the given SQLite connection;
 * the class declares nothing else.
 */
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Data.SQLite;
using Dapper;

using ICQClient.Domain;
using ICQClient.Domain.Dao;

namespace ICQClient.Controllers
{
    /*
    *  PAT Feature
    */
    public class PATCfgFeatureController : BaseController.InheritableCfgController
    {
        override protected BaseDao Dao(SQLiteConnection conn)
        {
            return new CfgFeatureDao(conn);
        }

    }
}
