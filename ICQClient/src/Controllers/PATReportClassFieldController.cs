/*
 * Report-database controller for class fields: it points the connection at the report SQLite file
 * and supplies RepClassFieldDao for data access.
 */
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using System.Data.SQLite;

namespace ICQClient.Controllers
{
    public class PATReportClassFieldController : BaseController.InheritableDaoController
    {
        public PATReportClassFieldController() : base()
        {
            m_DBIdentifier = DBIdentifier.DB_REPORT;
        }

        override protected BaseDao Dao(SQLiteConnection conn)
        {
            return new RepClassFieldDao(conn);
        }
    }
}
