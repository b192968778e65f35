/*
 * Converts feature-typer configuration records between CfgFeatureTyper entities and ICQResult040
 * items, and fills in the CfgDao overrides for this record kind. Reads take the configs_040 list
 * of an ICQResult, convert each item with FromConfig and re-sort the result. Writes convert one
 * entity with ToConfig, wrap it in a new single-item ICQResult and pass that to SetConfigEx on
 * m_icqWrapper after CheckWrapper. PrepareNamesAndValuesEx and PrepareEntity convert entities to
 * and from name/value pairs keyed by the same seventeen uppercase field names.
 */
using ICQClient.Classes;
using BrideRo.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient.Domain.Dao
{
    /// <summary>
    /// Feature An extended field type
    /// </summary>
    public class CfgFeatureTyperDao : CfgDao<CfgFeatureTyper>
    {
        /// <summary>
        /// Passes the connection to the base class and fixes the table name and object type number
        /// used for this record kind.
        /// </summary>
        public CfgFeatureTyperDao(SQLiteConnection connection) : base(connection)
        {
            m_tableName = "ICQ040";
            m_objectType = 64;
        }

        /// <summary>
        /// Orders records by FEATUREID, then ORDER, then FIELDTYPEOF1; a later key is checked only
        /// when every earlier one is equal.
        /// </summary>
        private static int GetByQueryData_Sort(CfgFeatureTyper objA, CfgFeatureTyper objB)
        {
            int ret = 0;
            if ((ret = objA.FEATUREID.CompareTo(objB.FEATUREID)) == 0)
            {
                if ((ret = objA.ORDER.CompareTo(objB.ORDER)) == 0)
                {
                    string keyA = objA.FIELDTYPEOF1;
                    // Replacing null or empty with "-" keeps CompareTo from being called on null
                    // and makes null and empty sort as equal.
                    if (string.IsNullOrEmpty(keyA)) keyA = "-";
                    string keyB = objB.FIELDTYPEOF1;
                    if (string.IsNullOrEmpty(keyB)) keyB = "-";
                    // string.CompareTo uses the current culture, so the order of type names can
                    // vary with culture settings.
                    ret = keyA.CompareTo(keyB);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the list from every configs_040 item of icqConfig; queryData is not read here.
        /// </summary>
        protected override List<CfgFeatureTyper> GetByQueryData(ICQResult icqConfig, QueryData queryData)
        {
            List<CfgFeatureTyper> ret = new List<CfgFeatureTyper>();
            CfgFeatureTyper entity;
            foreach (ICQResult040 config in icqConfig.configs_040)
            {
                entity = FromConfig(config);
                ret.Add(entity);
            }
            //由于GetObject040只支持按FeatureID排序，所以自已再次排序
            ret.Sort(GetByQueryData_Sort);
            return ret;
        }

        /// <summary>
        /// Returns 1 when the wrapper exists and SetConfigEx does not throw, and 0 when the wrapper
        /// is still null after CheckWrapper.
        /// </summary>
        public override int Insert(CfgFeatureTyper entity)
        {
            int ret = 0;
            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    ICQResult config;
                    config = new ICQResult();
                    ICQResult040 item = ToConfig(entity);
                    // Overwrites the ID that ToConfig copied from the entity; this is the only
                    // step in which Insert differs from Update.
                    item.objectid = 0;
                    config.configs_040.Add(item);
                    // config is passed by ref, but nothing reads it after the call, so any reply
                    // the wrapper puts in it is not used.
                    m_icqWrapper.SetConfigEx(ref config);
                    ret = 1;
                }
                catch (Exception)
                {
                    // The bare throw passes conversion or wrapper exceptions to the caller with
                    // their original stack trace.
                    throw;
                }
            }
            return ret;
        }

        public override int Update(CfgFeatureTyper entity)
        {
            int ret = 0;
            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    ICQResult config;
                    config = new ICQResult();
                    ICQResult040 item = ToConfig(entity);
                    config.configs_040.Add(item);
                    // Sends the entity's own ID as objectid, unlike Insert.
                    m_icqWrapper.SetConfigEx(ref config);
                    ret = 1;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return ret;
        }

        protected override void PrepareNamesAndValues(CfgFeatureTyper entity, ref string names, ref object values)
        {
            // The dbFieldsOnly flag makes no difference in this class, because the Ex method
            // always produces the same seventeen keys.
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        protected override void PrepareNamesAndValuesEx(CfgFeatureTyper entity, bool dbFieldsOnly, ref string names, ref object values)
        {
            if (entity != null)
            {
                // Replaces whatever the caller passed in values; when entity is null the caller's
                // values object is kept and used below.
                values = new Dictionary<string, object>();
                ((IDictionary<string, object>)values).Add("ID", entity.ID);
                ((IDictionary<string, object>)values).Add("FEATUREID", entity.FEATUREID);
                ((IDictionary<string, object>)values).Add("ORDER", entity.ORDER);
                ((IDictionary<string, object>)values).Add("LOCKED", entity.LOCKED);
                ((IDictionary<string, object>)values).Add("REVISION", entity.REVISION);
                ((IDictionary<string, object>)values).Add("FIELDTYPEOF1", entity.FIELDTYPEOF1);
                ((IDictionary<string, object>)values).Add("FIELDVALUE1", entity.FIELDVALUE1);
                ((IDictionary<string, object>)values).Add("FIELDTYPEOF2", entity.FIELDTYPEOF2);
                ((IDictionary<string, object>)values).Add("FIELDVALUE2", entity.FIELDVALUE2);
                ((IDictionary<string, object>)values).Add("FIELDTYPEOF3", entity.FIELDTYPEOF3);
                ((IDictionary<string, object>)values).Add("FIELDVALUE3", entity.FIELDVALUE3);
                ((IDictionary<string, object>)values).Add("FIELDTYPEOF4", entity.FIELDTYPEOF4);
                ((IDictionary<string, object>)values).Add("FIELDVALUE4", entity.FIELDVALUE4);
                ((IDictionary<string, object>)values).Add("TYPEOF", entity.TYPEOF);
                ((IDictionary<string, object>)values).Add("NUMERO", entity.NUMERO);
                ((IDictionary<string, object>)values).Add("NAME", entity.NAME);
                ((IDictionary<string, object>)values).Add("NOTE", entity.NOTE);
            }
            // Joins the dictionary keys with commas, for example "ID,FEATUREID,ORDER,...", in the
            // dictionary's enumeration order.
            names = string.Empty;
            // Each entry is read through dynamic Key, so values must enumerate key/value pairs; a
            // null entity together with null values throws NullReferenceException here.
            foreach (dynamic entry in (IEnumerable)values)
            {
                if (names.Length > 0)
                    names += ",";
                names += entry.Key;
            }
        }

        /// <summary>
        /// Reads each uppercase property by name through dynamic binding, so values must expose
        /// every key that PrepareNamesAndValuesEx writes, or binding fails at runtime.
        /// </summary>
        protected override CfgFeatureTyper PrepareEntity(dynamic values)
        {
            CfgFeatureTyper entity = new CfgFeatureTyper();
            entity.ID = values.ID;
            entity.FEATUREID = values.FEATUREID;
            entity.ORDER = values.ORDER;
            entity.LOCKED = values.LOCKED;
            entity.REVISION = values.REVISION;
            entity.FIELDTYPEOF1 = values.FIELDTYPEOF1;
            entity.FIELDVALUE1 = values.FIELDVALUE1;
            entity.FIELDTYPEOF2 = values.FIELDTYPEOF2;
            entity.FIELDVALUE2 = values.FIELDVALUE2;
            entity.FIELDTYPEOF3 = values.FIELDTYPEOF3;
            entity.FIELDVALUE3 = values.FIELDVALUE3;
            entity.FIELDTYPEOF4 = values.FIELDTYPEOF4;
            entity.FIELDVALUE4 = values.FIELDVALUE4;
            entity.TYPEOF = values.TYPEOF;
            entity.NUMERO = values.NUMERO;
            entity.NAME = values.NAME;
            entity.NOTE = values.NOTE;
            return entity;
        }

        /// <summary>
        /// Copies every field one to one, and the entity ID comes from objectid; strtypeof maps to
        /// TYPEOF, the one pair whose names differ beyond case.
        /// </summary>
        protected CfgFeatureTyper FromConfig(ICQResult040 config)
        {
            CfgFeatureTyper entity = new CfgFeatureTyper() {
                ID = config.objectid,
                FEATUREID = config.featureid,
                ORDER = config.order,
                LOCKED = config.locked,
                REVISION = config.revision,
                FIELDTYPEOF1 = config.fieldtypeof1,
                FIELDVALUE1 = config.fieldvalue1,
                FIELDTYPEOF2 = config.fieldtypeof2,
                FIELDVALUE2 = config.fieldvalue2,
                FIELDTYPEOF3 = config.fieldtypeof3,
                FIELDVALUE3 = config.fieldvalue3,
                FIELDTYPEOF4 = config.fieldtypeof4,
                FIELDVALUE4 = config.fieldvalue4,
                TYPEOF = config.strtypeof,
                NUMERO = config.numero,
                NAME = config.name,
                NOTE = config.note
            };
            return entity;
        }

        /// <summary>
        /// The exact inverse of FromConfig, so a round trip through both keeps every field value.
        /// </summary>
        protected ICQResult040 ToConfig(CfgFeatureTyper entity)
        {
            ICQResult040 config = new ICQResult040() {
                objectid = entity.ID,
                featureid = entity.FEATUREID,
                order = entity.ORDER,
                locked = entity.LOCKED,
                revision = entity.REVISION,
                fieldtypeof1 = entity.FIELDTYPEOF1,
                fieldvalue1 = entity.FIELDVALUE1,
                fieldtypeof2 = entity.FIELDTYPEOF2,
                fieldvalue2 = entity.FIELDVALUE2,
                fieldtypeof3 = entity.FIELDTYPEOF3,
                fieldvalue3 = entity.FIELDVALUE3,
                fieldtypeof4 = entity.FIELDTYPEOF4,
                fieldvalue4 = entity.FIELDVALUE4,
                strtypeof = entity.TYPEOF,
                numero = entity.NUMERO,
                name = entity.NAME,
                note = entity.NOTE
            };
            return config;
        }
    }
}
