/*
 * Serves Comune records through the inherited DAO controller, with ComuneDao handling the data
 * access. After a read, each returned row gets an extra ASSOCIATO field, worked out against the
 * ComunePAT records. The list form turns the raw rows into Comune objects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using System.Data.SQLite;
using Dapper;
using System.Dynamic;

using ICQClient.Domain;
using ICQClient.Domain.Dao;
using ICQClient.Controllers.BaseController;

namespace ICQClient.Controllers
{
    public class ComuneController : InheritableDaoController
    {
        override protected BaseDao Dao(SQLiteConnection conn)
        {
            return new ComuneDao(conn);
        }

        public override void DoOnAfterGet(SQLiteConnection conn, IEnumerable<dynamic> rows, long rowsCount)
        {
            ComunePATDao comunePATDao = new ComunePATDao(conn);
            ComuneDao comuneDao = new ComuneDao(conn);

            // The ComunePAT records are read once before the loop, so each row is matched in
            // memory rather than with a query per row.
            List<ComunePAT> alComunePAT = comunePATDao.GetByWhere(null);

            foreach( dynamic kv in rows )
            {
                // A null ID or IDPAT is treated as 0.
                long id = kv.ID ?? 0;
                long idPAT = kv.IDPAT ?? 0;

                //Dichiarazione inline per S.Predicate
                List<ComunePAT> alComunePATSel = alComunePAT.FindAll( cpat => cpat.IDCOMUNE == id );

                // Example: a row with ID 5 and a null IDPAT gets "SI" if any ComunePAT has
                // IDCOMUNE 5, and "-" otherwise.
                string isAssociatedWithPAT = alComunePATSel.Count > 0 || idPAT > 0 ? "SI" : "-";

                IDictionary<string, object> newRow = kv;

                newRow.Add("ASSOCIATO", isAssociatedWithPAT );
            }
        }

        protected override List<dynamic> GetAsObjectsList()
        {

            QueryRows res = Get();

            List<dynamic> alNewObject = new List<dynamic>();

            // A DAO with no connection is built here only to call FromDynamic, which maps each raw
            // row to a Comune.
            BaseDao dao = Dao(null);

            foreach (dynamic kv in res.list)
            {
                Comune comune = dao.FromDynamic(kv);
                alNewObject.Add(comune);

            }

            return alNewObject;
        }

    }
}
