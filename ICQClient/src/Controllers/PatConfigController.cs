/*
 * Serves PAT configuration rows through the inherited DAO controller. After rows are fetched, each
 * one gains two display columns: the names of its associated comuni, joined by " - ", and "SI"
 * when its ID equals the program's active configuration. GetAsObjectsList fetches the rows through
 * Get and maps each one into a PAT entity.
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
	public class PatConfigController : InheritableDaoController
	{
		protected override dapperDao.BaseDao Dao(SQLiteConnection conn)
		{
			return new dapperDao.PATDao(conn);
		}

		/// <summary>
		/// Both lookup tables are loaded once, before the loop, and every row reuses them instead
		/// of querying again.
		/// </summary>
		public override void DoOnAfterGet(SQLiteConnection conn, System.Collections.Generic.IEnumerable<object> rows, long rowsCount)
		{
			long active_config = Program.PAT_GetActiveConfig();

			dapperDao.ComunePATDao daoComuniConfigs = new dapperDao.ComunePATDao(conn);
			List<dapperDomain.ComunePAT> configs = daoComuniConfigs.GetByWhere(null);

			dapperDao.ComuneDao daoComuni = new dapperDao.ComuneDao(conn);
			List<dapperDomain.Comune> comuni = daoComuni.GetByWhere(null);

			foreach (dynamic row in rows)
			{
				long config = row.ID;
				List<dapperDomain.Comune> comuniConfig = Program.PAT_GetConfigComuni(config, comuni, configs);

				// Casting the row to a string-keyed dictionary lets the loop attach columns the
				// query did not return.
				IDictionary<string, object> propertyValues = (IDictionary<string, object>)row;
				string comuni_string = "";
				string active = "";

				foreach (dapperDomain.Comune comune in comuniConfig)
				{
					// For comuni A, B and C this builds "A - B - C"; with no comuni the column
					// stays an empty string.
					if (comuni_string.Length > 0) comuni_string += " - ";
					comuni_string += comune.NOME;
				}

				propertyValues.Add("COMUNI_ASSOCIATI", comuni_string);

				// Any configuration that is not the active one gets an empty ATTIVO value.
				if (config == active_config) active = "SI";
				propertyValues.Add("ATTIVO", active);

			}
		}

		protected override List<Object> GetAsObjectsList()
		{
			QueryRows qRows = Get();

			List<Object> jsonRows = new List<Object>();

			// The connection is null because this method uses the DAO only to convert rows with
			// FromDynamic, not to run queries.
			dapperDao.BaseDao dao = Dao(null);
			foreach (dynamic row in qRows.list)
			{
				dapperDomain.PAT Entity = dao.FromDynamic(row);
				jsonRows.Add(Entity);
			}

			return jsonRows;

		}


	}
}
