/*
 * Gives the report database access to file records through RepFileDao, and turns query rows into
 * RepFile objects for callers that want a typed list.
 */
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient.Controllers
{
    public class PATReportFileController : BaseController.InheritableDaoController
    {
        public PATReportFileController() : base()
        {
            m_DBIdentifier = DBIdentifier.DB_REPORT;
        }

        override protected BaseDao Dao(SQLiteConnection conn)
        {
            return new RepFileDao(conn);
        }

        override protected List<object> GetAsObjectsList()
        {
            QueryRows rows = Get();
            List<object> list = new List<object>();
            // The DAO is built with a null connection only to call FromDynamic, which maps each
            // row from Get into a RepFile.
            BaseDao dao = Dao(null);
            RepFile file;
            foreach (dynamic rowKey in rows.list)
            {
                file = dao.FromDynamic(rowKey);
                list.Add(file);
            }

            return list;
        }
    }
}
