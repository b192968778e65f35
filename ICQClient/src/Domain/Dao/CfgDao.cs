/*
 * Gives typed access to configuration objects of one object type through the ICQWrapper obtained
 * from Program. Reads fetch the whole configuration for m_objectType and let the subclass turn it
 * into entities. They then filter and page those entities in memory with a parsed QueryData.
 * Object-typed insert, update and delete calls are converted into T by the subclass's
 * PrepareEntity and forwarded to the typed abstract methods or to DeleteByID. Every read and
 * delete first calls CheckWrapper and returns an empty list or zero when no wrapper can be
 * obtained.
 */
using ICQClient.Classes;
using ICQClient.Domain.Dao;
using BrideRo;
using BrideRo.Classes;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    public abstract class CfgDao<T>:BaseDao
    {
        protected ICQWrapper m_icqWrapper;
        /// <summary>
        /// Selects the configuration object type for GetConfig and DeleteConfigEx; this class never
        /// assigns it, so it stays 0 unless a subclass sets it.
        /// </summary>
        protected Int64 m_objectType;

        public CfgDao(SQLiteConnection connection) : base(connection)
        {
            m_icqWrapper = null;
        }

        public override Object FromDynamic(Object values_original)
        {
            // The dynamic cast defers binding of PrepareEntity to run time; the subclass builds
            // the T.
            T entity = PrepareEntity((dynamic)values_original);
            return entity;
        }

        public virtual T GetByID(Int64 ID)    
        {
            T entity = default(T);
            // For ID 5 this builds " ID = 5"; the result is the first match, or default(T) when
            // nothing matches.
            String where = " ID = " + ID.ToString();
            List<T> entities = GetByWhere(where);
            if (entities.Count > 0)
                entity = entities[0];
            return entity;
        }

        public virtual List<T> GetByWhere(String where)
        {
            List<T> subsetEntities = new List<T>();

            // The wrapper is looked up again on every call; when none is available the empty list
            // is returned.
            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    ICQResult config = null;
                    // The whole configuration for the object type is fetched, so all filtering and
                    // paging below happen in memory.
                    m_icqWrapper.GetConfig(m_objectType, null, ref config);
                    ICQClient.Classes.QueryData qdata = ICQClient.Classes.QueryParser.ParseQuery(where);

                    Int64 configIndex;

                    // With no OFFSET the scan starts at the first match; with no LIMIT every match
                    // after the offset is kept.
                    Int64 offset = (qdata.offset.HasValue == true) ? qdata.offset.Value : 0;
                    Int64 limit = (qdata.limit.HasValue == true) ? qdata.limit.Value : Int64.MaxValue;
                    configIndex = 0;
                    Int64 queryMatchedIndex = 0;

                    List<T> entities = GetByQueryData(config, qdata);

                    // configIndex counts matching entities and queryMatchedIndex counts matches
                    // past the offset. With offset 2 and limit 3, matches 0 and 1 are skipped and
                    // matches 2 to 4 are added. Later matches are counted but not added, and the
                    // loop still runs to the end.
                    foreach (T entity in entities)
                    {
                        if (qdata.Match(entity))
                        {
                            if (configIndex >= offset)
                            {
                                if (queryMatchedIndex < limit)
                                    subsetEntities.Add(entity);
                                queryMatchedIndex++;
                            }

                            configIndex++;
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return subsetEntities;
        }

        public override List<Object> GetByWhereAsObjectsList(String where)
        {
            List<Object> entities_oList = new List<Object>();
            List<T> entities = new List<T>();

            entities = GetByWhere(where);
            foreach (T entity in entities)
            {
                entities_oList.Add(entity);
            }

            return entities_oList;
        }
        public override List<Object> GetByWhereAsDynamic(String where) {

            List<Object> entities_oList = new List<Object>();
            List<T> entities = new List<T>();            
            
            entities = GetByWhere(where);
            String names;
            Object values;
            foreach (T entity in entities)
            {                
                names = null;
                values = null;
                // The flag true asks for database fields only; the names string is discarded and
                // only the values object is returned per entity.
                PrepareNamesAndValuesEx(entity, true, ref names, ref values);

                entities_oList.Add((dynamic)values);
            }

            return entities_oList;
        }

        public abstract Int32 Insert(T entity);
        public abstract Int32 Update(T entity);
                
        /// <summary>
        /// The object is converted into T first, so the typed Insert(T) overload receives it.
        /// </summary>
        public override Int32 Insert(Object values_original)       
        {
            T entity = PrepareEntity((dynamic)values_original);
            Int32 retVal = Insert(entity);
            return retVal;
        }

        public override Int32 Update(Object values_original)
        {
            T entity = PrepareEntity((dynamic)values_original);
            Int32 retVal = Update(entity);
            return retVal;
        }

        public Int32 Delete(BaseType entity)
        {
            // A null entity is passed on as ID 0.
            Int64 ID = (entity != null) ? entity.ID : 0;
            Int32 retVal = DeleteByID(ID);
            return retVal;
        }    
        public override Int32 Delete(Object values_original)
        {
            // ID is read as a dynamic member, so an object without an ID member fails at run time;
            // a null ID becomes 0.
            Int64? ID = ((dynamic)values_original).ID;
            Int32 retVal = DeleteByID(((ID!=null)?(ID.Value): 0));
            return retVal;
        }    
        public Int32 DeleteByID(Int64 ID)
        {
            Int32 hrRetVal = 0;

            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    m_icqWrapper.DeleteConfigEx(m_objectType, ID);
                    // 1 means DeleteConfigEx returned without throwing; 0 is returned only when
                    // there is no wrapper.
                    hrRetVal = 1;
                }
                catch(Exception)
                {
                    throw;
                }            
            }

            return hrRetVal;
        }

        public Int32 DeleteAll()
        {
            Int32 hrRetVal = 0;
            return hrRetVal;
        }

        /// <summary>
        /// Reuses the wrapper Program already holds, otherwise tries to create one. If creation
        /// throws, the wrapper is uninitialised and m_icqWrapper is left null, so callers skip
        /// their work instead of seeing the exception.
        /// </summary>
        protected void CheckWrapper()
        {
            ICQWrapper wrapper = Program.ICQ_GetWrapper();            
            if (wrapper == null)
            {
                try
                {
                    wrapper = Program.ICQ_InitWrapper();
                }
                catch (Exception)
                {
                    wrapper = null;
                    Program.ICQ_UninitWrapper();
                }            
            }

            m_icqWrapper = wrapper;
        }

        protected abstract void PrepareNamesAndValues(T entity, ref String names, ref Object values);
        protected abstract T PrepareEntity(Object values);

        /// <summary>
        /// The base version ignores dbFieldsOnly and defers to PrepareNamesAndValues.
        /// </summary>
        protected virtual void PrepareNamesAndValuesEx(T entity, Boolean dbFieldsOnly, ref String names, ref Object values){
            PrepareNamesAndValues(entity, ref names, ref values);
        }

        /// <summary>
        /// Turns the fetched configuration into entities; GetByWhere still applies Match, offset
        /// and limit to whatever this returns.
        /// </summary>
        protected abstract List<T> GetByQueryData(ICQResult icqConfig, ICQClient.Classes.QueryData queryData);
        
    }
}
