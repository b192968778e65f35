/*
 * Serves class records from the report database through the inheritable DAO controller base, using
 * RepClassDao and converting fetched rows into RepClass entities.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Data.SQLite;
using ICQClient.Controllers.BaseController;
using dapperDao = ICQClient.Domain.Dao;
using dapperDomain = ICQClient.Domain;

namespace ICQClient.Controllers
{
	public class PATReportClassController : InheritableDaoController
	{
		public PATReportClassController() : base()
		{
			// Points the base controller at the report database rather than another store.
			m_DBIdentifier = DBIdentifier.DB_REPORT;
		}

		protected override dapperDao.BaseDao Dao(SQLiteConnection conn)
		{
			return new dapperDao.RepClassDao(conn);
		}

		protected override List<Object> GetAsObjectsList()
		{
			// Rows arrive as dynamic objects; an empty list yields an empty result.
			QueryRows qRows = Get();

			List<Object> jsonRows = new List<Object>();

			// The DAO built with no connection only maps each dynamic row to a RepClass entity.
			dapperDao.BaseDao dao = Dao(null);
			foreach (dynamic row in qRows.list)
			{
				dapperDomain.RepClass Entity = dao.FromDynamic(row);
				jsonRows.Add(Entity);
			}

			return jsonRows;

		}

	}
}
