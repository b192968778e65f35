/*
 * Maps rows of one SQLite table to entities of type T through Dapper, and maps entities back into
 * parameterised INSERT and UPDATE statements. Subclasses supply two hooks: PrepareEntity builds a
 * T from a dynamic row or values object, and PrepareNamesAndValues yields a comma-separated column
 * list plus an object whose members Dapper binds to @-parameters of the same names. Reads build
 * SELECT text from the inherited m_tableName, while writes pass through PrepareNamesAndValuesEx
 * into the protected Insert and Update. Those two expand the column list into the VALUES or SET
 * clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    public abstract class ICQDao<T>: BaseDao
    {
        public ICQDao(SQLiteConnection connection) :
            base(connection)
        {
        }

        /// <summary>
        /// Each piece of names is used verbatim as both a column name and a parameter name, so the
        /// list must be split by bare commas with no surrounding spaces.
        /// </summary>
        protected abstract void PrepareNamesAndValues(T entity, ref string names, ref object values);
        protected abstract T PrepareEntity(dynamic values);

        public override object FromDynamic(dynamic values_original)
        {
            T entity = PrepareEntity(values_original);
            return entity;
        }        

        public T GetByID(long ID)
        {
            // If no row matches, default(T) is returned; if several rows matched, the last one
            // would win.
            T entity = default(T);

            string SQL_CMD = "SELECT * FROM " + m_tableName + " WHERE ID = " + ID.ToString();
            var enumerable = m_connection.Query(SQL_CMD);
            List<dynamic> dlist = enumerable.ToList<dynamic>();
            foreach (dynamic line in dlist)
            {
                entity = PrepareEntity(line);
            }

            return entity;
        }

        /// <summary>
        /// The where text is appended as raw SQL, and a null or empty value selects every row.
        /// </summary>
        public virtual List<T> GetByWhere(string where)
        {
            List<T> entity_list = new List<T>();            
            T entity = default(T);

            string SQL_CMD = "SELECT * FROM " + m_tableName;
            if (!string.IsNullOrEmpty(where))
            {
                SQL_CMD += " WHERE " + where;
            }

            var enumerable = m_connection.Query(SQL_CMD);
            List<dynamic> dlist = enumerable.ToList<dynamic>();
            foreach (dynamic line in dlist)
            {
                entity = PrepareEntity(line);
                // Rows for which PrepareEntity returns null are dropped rather than added as null
                // entries.
                if (entity != null)
                {
                    entity_list.Add(entity);
                }
            }

            return entity_list;
        }

        /// <summary>
        /// Boxes each T so callers working through the base class get untyped results.
        /// </summary>
        public override List<object> GetByWhereAsObjectsList(string where)
        {
            List<object> entity_list = new List<object>();            
            List<T> entity_list2 = new List<T>();            

            entity_list2 = GetByWhere(where);
            foreach (T item in entity_list2)
            {
                entity_list.Add(item);
            }

            return entity_list;
        }  

        public int Insert(T entity)
        {
            int ret_val;
            string names = null;
            object values = null;
            // Passes dbFieldsOnly as true, which the base PrepareNamesAndValuesEx ignores, but an
            // override may use it to filter columns.
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
            ret_val = Insert(entity, names, values);

            return ret_val;
        }

        public override int Insert(object values_original)
        {
            // The incoming values are first turned into a T, so both Insert overloads share the
            // same column and parameter path.
            T entity = PrepareEntity(values_original);

            int ret_val;
            string names = null;
            object values = null;
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
            ret_val = Insert(entity, names, values);

            return ret_val;
        }

        public int Update(T entity)
        {
            int ret_val;
            string names = null;
            object values = null;
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
            ret_val = Update(entity, names, values);

            return ret_val;
        }

        public override int Update(object values_original)
        {
            T entity = PrepareEntity(values_original);

            int ret_val;
            string names = null;
            object values = null;
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
            ret_val = Update(entity, names, values);

            return ret_val;
        }

        public int Delete(BaseType entity)
        {
            int ret_val;
            // A null entity maps to ID 0, so only a row stored with ID 0 could be removed.
            long ID = (entity != null) ? entity.ID : 0;
            ret_val = DeleteByID(ID);
            return ret_val;
        }

        public override int Delete(dynamic values_original)
        {
            int ret_val;
            long? ID = values_original.ID;
            // A null ID member is treated as 0.
            long ID_val = ID.HasValue ? ID.Value : 0;
            ret_val = DeleteByID(ID_val);
            return ret_val;
        }


        public int DeleteByID(long ID)
        {
            // Returns the number of rows deleted, which is 0 when no row has that ID.
            int ret_val = m_connection.Execute("DELETE FROM " + m_tableName + " WHERE ID=" + ID.ToString());        
            return ret_val;
        }

        public int DeleteAll()
        {
            // Removes every row with a non-negative ID; any row with a negative ID is kept.
            int ret_val = m_connection.Execute("DELETE FROM " + m_tableName + " WHERE ID >= 0");
            return ret_val;
        }


        protected int Insert(object entity, string names, object values)
        {
            int ret_val;
            // The cast requires entity to be a BaseType or null; any other type throws
            // InvalidCastException.
            BaseType bse = (BaseType)entity;
            // For names "Name,Age" this gives "@Name, @Age".
            string sets = FieldsToValueNames_Insert(names);

            // The new row's ID is kept by the open connection only, so it stays open for the
            // caller to dispose.
            if (m_connection.State != System.Data.ConnectionState.Open)
                m_connection.Open();
            ret_val = m_connection.Execute("INSERT INTO " + m_tableName + " (" + names + ") values (" + sets + ")", values);
            // The stored entity takes the ID the database gave the new row.
            if(bse!= null)
                bse.ID = m_connection.LastInsertRowId;
            return ret_val;
        }

        protected int Update(object entity, string names, object values)
        {
            int ret_val = 0;
            BaseType bse = (BaseType)entity;
            string sets = FieldsToValueNames_Update(names);

            dynamic lcl_values = values;
            // The entity's own ID is preferred, and the values object's ID member is only read
            // when the entity supplies none.
            long? ID_val = null;
            if (bse != null)
                ID_val = bse.ID;
            if (!ID_val.HasValue)
                ID_val = lcl_values.ID;
            long ID = ID_val.HasValue ? ID_val.Value : 0;
            // ID 0 counts as an entity that was never stored, so no UPDATE runs and 0 is returned.
            if (ID != 0)
            {
                ret_val = m_connection.Execute("UPDATE " + m_tableName + " SET " + sets + " WHERE ID=" + ID.ToString(), values);
            }

            return ret_val;
        }

        /// <summary>
        /// Splits the column list on commas and prefixes each piece with @, joining the results
        /// with ", ".
        /// </summary>
        protected string FieldsToValueNames_Insert(string fields)
        {
            string names = "";
            string[] lines_array = fields.Split(',');
            int cnt = 0;
            foreach (string line in lines_array)
            {
                if (cnt > 0) names += ", ";
                names += "@" + line;
                cnt++;
            }
            return names;
        }
        protected string FieldsToValueNames_Update(string fields)
        {
            string names = "";
            string[] lines_array = fields.Split(',');
            int cnt = 0;
            foreach (string line in lines_array)
            {
                if (cnt > 0) names += ", ";
                names += line + "=@" + line;
                cnt++;
            }
            return names;
        }
        /// <summary>
        /// Subclasses can override this to choose columns by dbFieldsOnly; the base version
        /// forwards straight to PrepareNamesAndValues.
        /// </summary>
        protected virtual void PrepareNamesAndValuesEx(T entity, bool dbFieldsOnly, ref string names, ref object values) 
        {
            PrepareNamesAndValues(entity, ref names, ref values);
        }

    }
}
