/*
 * Serves grid-style CRUD over one SQLite table by routing HTTP verbs to a DAO obtained from
 * Dao(conn). Get reads paging, filter, sort and where values from the query string, builds a where
 * clause with GridFilterHandler, and fetches both one page of rows and the full match count. Post
 * inserts, or runs EXPORTEXCEL when a task is given; Put and Delete act only on records whose ID
 * is not -1. Each request opens its own connection and reports errors through the QueryRows
 * message and success fields.
 */
using ICQClient.Domain.Dao;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using System.Dynamic;
using Dapper;
using System.Security.Cryptography;
using ICQClient.Controllers;

namespace ICQClient.Controllers.BaseController
{
    /// <summary>
    /// Subclasses supply the DAO, table and database identifier; this class fixes the request flow
    /// around them.
    /// </summary>
    public abstract class InheritableCfgController : InheritableController
    {
        protected override void DoInsert(SQLiteConnection conn, dynamic data)
        {
            Dao(conn).Insert(data);
        }
        protected override void DoUpdate(SQLiteConnection conn, dynamic data)
        {
            Dao(conn).Update(data);
        }
        protected override void DoDelete(SQLiteConnection conn, dynamic data)
        {
            Dao(conn).Delete(data);
        }

        /// <summary>
        /// Empty hook: subclasses can override it to post-process the fetched page while the
        /// connection is still open.
        /// </summary>
        public override void DoOnAfterGet(SQLiteConnection connection, IEnumerable<dynamic> rows, long rowsCount)
        {

        }

        public override QueryRows Get()
        {
            string tmp;

            QueryRows retVal = new QueryRows();

            // These values are parsed before the try block, so a non-numeric start or limit throws
            // out of Get instead of being reported in retVal.
            tmp = Request.GetQueryString("start");
            if (String.IsNullOrEmpty(tmp)) tmp = "0";
            int start = Int32.Parse(tmp);

            tmp = Request.GetQueryString("limit");
            // With no limit given, up to 99999 rows are returned, which in practice means the
            // whole table.
            if (String.IsNullOrEmpty(tmp)) tmp = "99999";
            int limit = Int32.Parse(tmp);

            tmp = Request.GetQueryString("page");
            if (String.IsNullOrEmpty(tmp)) tmp = "1";
            Int32.Parse(tmp);

            string filter = Request.GetQueryString("filter");
            string sorter = Request.GetQueryString("sort");
            string where = Request.GetQueryString("where");
            
            string tab = TABName();

            GridFilterHandler gridFilter = new GridFilterHandler();
            gridFilter.SetFilter(filter);
            gridFilter.SetSorter(sorter);
            string whereData;

            IEnumerable<dynamic> rowsList = new List<dynamic>();
            IEnumerable<dynamic> resultSetCount = new List<dynamic>();
            long totalCount = 0;

            // These defaults make retVal a successful empty result if the code below does not
            // replace them.
            retVal.list = rowsList;
            retVal.totalCount = totalCount;
            retVal.success = true;

            try
            {
                using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                {
                    BaseDao dao = Dao(conn);

                    // The same whereData is used for the page query and the count query, so both
                    // see identical filter and sort.
                    whereData = gridFilter.GetWhereString(where, true, true);

                    // Example: start=20 and limit=10 append " LIMIT 10 OFFSET 20", so rows 21 to
                    // 30 of the filtered set are returned.
                    String resultSetWhereData = whereData + " LIMIT " + limit.ToString() + " OFFSET " + start.ToString();

                    rowsList = dao.GetByWhereAsDynamic(resultSetWhereData);
                    resultSetWhereData = whereData;
                    // The count is taken by fetching every matching row without LIMIT/OFFSET and
                    // counting them in memory.
                    resultSetCount = dao.GetByWhereAsDynamic(resultSetWhereData);
                    totalCount = resultSetCount.Count();

                    // Runs before the results are stored, so an override can change the row
                    // objects in place.
                    DoOnAfterGet(conn, rowsList, totalCount);

                    retVal.list = rowsList;
                    retVal.totalCount = totalCount;
                }
            }
            catch (Exception ex)
            {                
                // Any exception from the database or DAO turns into success=false with the
                // exception text.
                retVal.message = "Rilevato problema: " + ex.Message + "!";
                retVal.success = false;
            }

            return retVal;
        }

        public override QueryRows Post(dynamic data)
        {
            QueryRows retVal = new QueryRows();

            // Starts from the error defaults; success becomes true only after the DAO call returns
            // without throwing.
            retVal.Default_ServerError();

            try
            {
                // An empty or missing task means a plain insert; any other value selects a special
                // action.
                string doWork = data.task;
                if (String.IsNullOrEmpty(doWork))
                {
                    using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                    {
                        // tento insert solo se manca l'ID
                        if (data.ID == -1)
                        {
                            // Insert runs only when ID is -1; a record with any other ID leaves
                            // the default error result.
                            DoInsert(conn, data);
                            retVal.success = true;
                        }
                    }
                }
                else
                {
                    switch (doWork)
                    {
                        case "EXPORTEXCEL":
                            ExportExcel(data, ref retVal);
                            break;

                        default:
                            // Unknown task names report not-implemented instead of throwing.
                            retVal.Default_NotImplemented();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.message = "Rilevato problema: " + ex.Message + "!";
                retVal.success = false;
            }

            return retVal;
        }

        public override QueryRows Put(dynamic data)
        {
            QueryRows retVal = new QueryRows();

            retVal.Default_ServerError();

            try
            {
                using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                {
                    // tento update solo se c'è l'ID
                    if (data.ID != -1)
                    {
                        // An ID of -1 marks a record that has not been saved yet, so it is skipped
                        // and the error default stays.
                        DoUpdate(conn, data);
                        retVal.success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.message = "Rilevato problema: " + ex.Message + "!";
                retVal.success = false;
            }

            return retVal;
        }

        public override QueryRows Delete(dynamic data)
        {
            QueryRows retVal = new QueryRows();

            retVal.Default_ServerError();

            try
            {
                using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
                {
                    // tento delete solo se c'è l'ID
                    if (data.ID != -1)
                    {
                        // Uses the same -1 rule as Put: unsaved records are not deleted.
                        DoDelete(conn, data);
                        retVal.success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal.message = "Rilevato problema: " + ex.Message + "!";
                retVal.success = false;
            }

            return retVal;
        }

        protected override List<object> GetAsObjectsList()
        {
            // Returns null instead of a list, so callers of this method must handle null.
            return null;
        }
    }
}
