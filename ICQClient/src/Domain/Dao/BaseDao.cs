/*
 * Defines the data-access base that keeps a SQLite connection and a table name, and declares
 * conversion, insert, update, delete and query hooks whose defaults do nothing.
 */
using System;
using System.Collections.Generic;
using Dapper;
using System.Data.SQLite;
using ICQClient.Domain;
using ICQClient.Classes;
using System.Dynamic;

namespace ICQClient.Domain.Dao
{
    public class BaseDao
    {
        protected SQLiteConnection m_connection;
        protected String m_tableName = "__NONAME__";
        public String TABName
        {
            get { return m_tableName;}
            // The setter discards the assigned value, so TABName always returns m_tableName.
            set {}
        }
        public BaseDao(SQLiteConnection connection)
        {
            m_connection = connection;
        }
        /// <summary>
        /// A subclass that overrides none of these hooks gets null or -1 back.
        /// </summary>
        public virtual Object FromDynamic(Object values_original) { return null; }
        public virtual Int32 Insert(Object values_original) { return -1; }
        public virtual Int32 Update(Object values_original) { return -1; }        
        public virtual Int32 Delete(Object values_original) { return -1; }
        public virtual List<Object> GetByWhereAsObjectsList(String where) { return null; }
        public virtual List<Object> GetByWhereAsDynamic(String where) { return null; }

    }
}
