/*
 * Exposes one SQLite table as a REST resource with paging, filtering and sorting on reads and with
 * insert, update and delete on writes. Get builds two queries from the same filter: one for the
 * requested page of rows and one for the total number of matching rows. It then calls DoOnAfterGet
 * while the connection is still open. Post, Put and Delete each open their own connection and pass
 * the dynamic payload to the Do* hooks, which hand it to the BaseDao returned by Dao(conn). Each
 * action returns a QueryRows whose success flag and message report the outcome, and exceptions are
 * caught inside each action's try block.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Linq;
using ICQClient.Domain.Dao;
using System.Data.SQLite;
using Dapper;
using System.Collections.Generic;
 

namespace ICQClient.Controllers.BaseController
{
    public abstract class InheritableDaoController : InheritableController
    { 

        #region ABSTRACT
        /// <summary>
        /// Hands the whole dynamic payload to the DAO bound to this connection. The same pattern is
        /// used for update and delete below.
        /// </summary>
        protected override void DoInsert(SQLiteConnection conn, dynamic data)
        {
             
            BaseDao dao = this.Dao(conn);
            dao.Insert(data);
        }

        protected override void DoUpdate(SQLiteConnection conn, dynamic data)
        {
            
            BaseDao dao = this.Dao(conn);
            dao.Update(data);
        }



        protected override void DoDelete(SQLiteConnection conn, dynamic data)
        {
             
            BaseDao dao = this.Dao(conn);
            dao.Delete(data);
        }


        /// <summary>
        /// Empty hook that subclasses can override to post-process the fetched page. It runs before
        /// the rows are copied into the response, using the same open connection.
        /// </summary>
        public override void DoOnAfterGet(SQLiteConnection connection, IEnumerable<object> rows, long rowsCount)
        {
             
        }
        #endregion
                

        #region METODI:  http://localhost/icq/api/v1/anagraficabase
        
        public override QueryRows Get()
        { 
            // Missing paging parameters fall back to offset 0, a limit of 99999 and page 1.
            // Int32.Parse runs outside the try block, so a non-numeric value throws out of Get
            // instead of being reported in the message.
            string startParams = base.Request.GetQueryString("start");
            if (string.IsNullOrEmpty(startParams))
                startParams = "0";
            Int32 start = Int32.Parse(startParams);
            
            string limitParams = base.Request.GetQueryString("limit");
            if (string.IsNullOrEmpty(limitParams))
                limitParams = "99999";
            Int32 limit = Int32.Parse(limitParams);

            string pageParams = base.Request.GetQueryString("page");
            if (string.IsNullOrEmpty(pageParams))
                pageParams = "1";
            Int32 page = Int32.Parse(pageParams);


            string filter = base.Request.GetQueryString("filter");
            string sort = base.Request.GetQueryString("sort");
            string where = base.Request.GetQueryString("where");
            string tableName = this.TABName();
            

            #region Creazione filter/order by/where
            // The same handler drives both queries, so the page and the count always use one
            // filter.
            GridFilterHandler sqlFilter = new GridFilterHandler();
            sqlFilter.SetFilter( filter);
            sqlFilter.SetSorter(sort);
            
            #endregion



            #region Esecuzione query per lettura dati
            string queryWHERE, querySQL; 
            IEnumerable<dynamic> listQuery = new List<dynamic>();
            IEnumerable<dynamic> totalQuery = null;
            Int64 totalCounter = 0;
            

 
            #region  Lettura rows e calcolo totalCounter
            // The response is prefilled with an empty list, a zero count and success set to true.
            // If the query throws, the caller still receives a well-formed empty result with
            // success set to false.
            QueryRows q = new QueryRows();
            q.list = listQuery;
            q.totalCount = totalCounter;
            q.success = true;
            
            try
            {
                using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                {
                    

                    #region  Lettura rows
                    // The third argument is true here and false for the count query, so the two
                    // WHERE strings can differ.
                    queryWHERE = sqlFilter.GetWhereString(where,true,true);
                    // For example, start=20 and limit=10 produce "LIMIT 10 OFFSET 20", which
                    // returns matching rows 21 through 30.
                    querySQL =
                         "SELECT * FROM " + tableName + " " +
                         queryWHERE +
                         " LIMIT " + limit.ToString() + " OFFSET " + start.ToString() ;
                     
                    listQuery = conn.Query(querySQL);

                    queryWHERE = sqlFilter.GetWhereString(where, true, false);
                    // The count query has no LIMIT, so totalCount reflects every matching row and
                    // not just the current page.
                    querySQL = "SELECT COUNT(*) AS ROWCOUNT FROM " + tableName + " " + queryWHERE;
                    totalQuery = conn.Query(querySQL);

                    // COUNT(*) yields exactly one row, and Dapper exposes its ROWCOUNT alias as a
                    // dynamic property.
                    totalCounter = totalQuery.ToList()[0].ROWCOUNT;
                    #endregion
                 

                    // -------------------------APPLICA EVENTO AFTERGET
                    DoOnAfterGet(conn,listQuery, totalCounter); 
                    // -------------------------

                    q.list = listQuery;
                    q.totalCount = totalCounter;
 
                } //  END conn


            }
            catch (Exception exc)
            {
                q.message = "Si è verificato un errore : '" + exc.Message + "'";
                q.success = false;
            }
            #endregion
            #endregion

            return q;
        }

        
        public override QueryRows Post(dynamic data)
        {
            QueryRows qr = new QueryRows();
            // The response starts in the server-error state, so only a branch that completes sets
            // success to true.
            qr.Default_ServerError();
             
            try
            {                
                string task = data.task;
                switch (task)
                {
                    // An empty or missing task means a plain insert.
                    case "":
                    case null:
                        #region Insert
                        using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                        {
                            // Only a payload whose ID is -1 is inserted. Any other ID leaves the
                            // default error state unchanged.
                            if (data.ID == -1)
                            {
                                this.DoInsert(conn, data);
                                qr.success = true;
                            }
                        }
                        #endregion
                        break;

                    case "EXPORTEXCEL":
                        // The export writes directly into qr through the ref parameter.
                        ExportExcel(data,ref qr);
                        break;

                    default:
                        qr.Default_NotImplemented();
                        break;

                } // switch (task)

            } // try
            catch (Exception exc)
            {                
                qr.message = "Server errror: " + exc.Message;
                qr.success = false;
            }

            return qr;
        }
         

        public override QueryRows Put(dynamic data)
        {
            QueryRows qr = new QueryRows();
            qr.Default_ServerError();
            
            try
            {                
                using ( SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier) )
                {
                    // Put and Delete reject an ID of -1, which is the value that Post requires for
                    // inserts.
                    if (data.ID != -1)
                    {
                        this.DoUpdate(conn,data);
                        qr.success = true;
                    }
                } // END USING (conn)


            } // try
            catch (Exception exc)
            {
                // A payload without an ID fails at runtime during dynamic binding and is reported
                // here.
                qr.message = "Server errror: " + exc.Message;
                qr.success = false;
            }

            return qr;
        }
         

        public override QueryRows Delete(dynamic data)
        {
            QueryRows qr = new QueryRows();
            qr.Default_ServerError();
            
            try
            {                
                using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                {

                    // Only an ID other than -1 reaches DoDelete. Otherwise the response keeps its
                    // default error state.
                    if (data.ID != -1)
                    {
                        this.DoDelete(conn, data);
                        qr.success = true;
                    }
                } // END USING (conn)


            } // try
            catch (Exception exc)
            {
                qr.message = "Server errror: " + exc.Message;
                qr.success = false;
            }

            return qr;
        }

        #endregion

    }
}
