/*
 * Points the inherited configuration controller at feature-field-value data by returning a
 * CfgFeatureFieldValueDao built on the supplied SQLite connection.
 */
using System.Net.Http;
using System.Web.Http;

using System.Data.SQLite;
using ICQClient.Controllers.BaseController;
using dapperDao = ICQClient.Domain.Dao;
using dapperDomain = ICQClient.Domain;

namespace ICQClient.Controllers
{
	public class PATCfgFeatureFieldValueController : InheritableCfgController
	{
		protected override dapperDao.BaseDao Dao(SQLiteConnection conn)
		{
			return new dapperDao.CfgFeatureFieldValueDao(conn);
		}
	}
}
