/*
 * Esse3 variant of the generic report controller with the same behaviour: report database,
 * RepGenericDao access, and conversion of query rows into RepGeneric objects. It derives from
 * InheritableDaoController directly, so changes to PATReportGenericController do not reach it.
 */
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient.Controllers
{
    /**
    * Report Generic specialization for Esse3 GOMP 
    */
    public class PATReportGenericEssController : BaseController.InheritableDaoController
    {
        public PATReportGenericEssController() : base()
        {
            m_DBIdentifier = DBIdentifier.DB_REPORT;
        }

        override protected BaseDao Dao(SQLiteConnection conn)
        {
            return new RepGenericDao(conn);
        }

        override protected List<object> GetAsObjectsList()
        {
            QueryRows rows = Get();
            List<object> list = new List<object>();
            BaseDao dao = Dao(null);
            RepGeneric file;
            foreach (dynamic rowKey in rows.list)
            {
                file = dao.FromDynamic(rowKey);
                list.Add(file);
            }

            return list;
        }
    }
}
