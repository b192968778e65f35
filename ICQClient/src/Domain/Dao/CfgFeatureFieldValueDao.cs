/*
 * Converts feature field value records between the CfgFeatureFieldValue entity, the ICQResult031
 * records exchanged with the wrapper, and a column-name/value dictionary. Reads take the
 * configs_031 list of an ICQResult, convert each record with FromConfig and sort the result by
 * feature, field name and order. Insert and Update each wrap a single converted record in a new
 * ICQResult and pass it to SetConfigEx after CheckWrapper. The four boolean flag properties travel
 * as one bit mask, which ParseFlags unpacks and MergeFlags packs.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ICQClient.Classes;
using BrideRo;
using BrideRo.Classes;

namespace ICQClient.Domain.Dao
{
    public class CfgFeatureFieldValueDao : CfgDao<CfgFeatureFieldValue>
    {
        #region Construct object
        
        public CfgFeatureFieldValueDao(SQLiteConnection connection)
            : base(connection)
        {
            // m_tableName and m_objectType are fields inherited from CfgDao; this constructor only
            // assigns them after the base constructor has taken the connection.
            m_tableName = "ICQ031";
            m_objectType = 49L;
        }

        #endregion

        #region Helpers
        
        /// <summary>
        /// Sort keys are FEATUREID, then FIELDNAME, then ORDER, all ascending. For example,
        /// FEATUREID 3 against 5 gives -2, so feature 3 comes first and the names are never
        /// compared.
        /// </summary>
        private static int GetByQueryData_Sort(CfgFeatureFieldValue objA, CfgFeatureFieldValue objB)
        {
            int ret;
            if ((ret = (objA.FEATUREID - objB.FEATUREID)) == 0)
            {
                string nameA = objA.FIELDNAME;
                // Null or empty names are replaced with "-", so CompareTo is never called on a
                // null reference and the two kinds of missing name sort as equal.
                if (string.IsNullOrEmpty(nameA))
                {
                    nameA = "-";
                }

                string nameB = objB.FIELDNAME;
                if (string.IsNullOrEmpty(nameB))
                {
                    nameB = "-";
                }

                // string.CompareTo compares using the current culture, so the order of names can
                // differ between cultures.
                if ((ret = nameA.CompareTo(nameB)) == 0)
                {
                    ret = objA.ORDER - objB.ORDER;
                }
            }
            return ret;
        }

        #endregion

        #region DAO override methods
        
        protected override List<CfgFeatureFieldValue> GetByQueryData(ICQResult icqConfig, QueryData queryData)
        {
            List<CfgFeatureFieldValue> lst = new List<CfgFeatureFieldValue>();
            foreach (ICQResult031 icqResultObj in icqConfig.configs_031)
            {
                CfgFeatureFieldValue obj = FromConfig(icqResultObj);
                lst.Add(obj);
            }
            // List.Sort is not stable, so records whose feature, name and order all match may come
            // back in any relative order.
            lst.Sort(GetByQueryData_Sort);
            return lst;
        }


        /// <summary>
        /// Returns 1 when the wrapper is present and SetConfigEx does not throw. Returns 0 when
        /// CheckWrapper leaves m_icqWrapper null.
        /// </summary>
        public override int Insert(CfgFeatureFieldValue entity)
        {
            int ret = 0;

            CheckWrapper();

            if ((m_icqWrapper != null))
            {
                try
                {
                    ICQResult icqResult = new ICQResult();
                    ICQResult031 icqConfig = ToConfig(entity);
                    // objectid is set to 0 whatever entity.ID holds. This is the only step that
                    // differs from Update, which sends the entity's ID unchanged.
                    icqConfig.objectid = 0;
                    icqResult.configs_031.Add(icqConfig);

                    m_icqWrapper.SetConfigEx(ref icqResult);
                    ret = 1;
                }
                catch (Exception)
                {
                    // The bare throw rethrows the wrapper's exception with its original stack
                    // trace, so a failing call never yields a 0 result.
                    throw;
                }
            }

            return ret;
        }


        public override int Update(CfgFeatureFieldValue entity)
        {
            int ret = 0;

            CheckWrapper();

            if ((m_icqWrapper != null))
            {
                try
                {
                    ICQResult icqResult = new ICQResult();
                    ICQResult031 icqConfig = ToConfig(entity);
                    icqResult.configs_031.Add(icqConfig);

                    m_icqWrapper.SetConfigEx(ref icqResult);
                    ret = 1;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return ret;
        }

        protected override void PrepareNamesAndValues(CfgFeatureFieldValue entity, ref string names, ref dynamic values)
        {
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        /// <summary>
        /// Fills values with fourteen entries keyed by column name, then joins the keys with commas
        /// into names, such as "ID,FEATUREID,ORDER,...,DOMAIN_SINGLEVALUE". When entity is null,
        /// values keeps whatever the caller passed and names is built from its keys.
        /// </summary>
        protected override void PrepareNamesAndValuesEx(CfgFeatureFieldValue entity, bool dbFieldsOnly, ref string names, ref dynamic values)
        {
            if (entity != null)
            {
                values = new Dictionary<string, object>();
                values.Add("ID", entity.ID);
                values.Add("FEATUREID", entity.FEATUREID);
                values.Add("ORDER", entity.ORDER);
                values.Add("LOCKED", entity.LOCKED);
                values.Add("FIELDID", entity.FIELDID);
                values.Add("FIELDNAME", entity.FIELDNAME);
                values.Add("FIELDVALUE", entity.FIELDVALUE);
                values.Add("FIELDDESCR", entity.FIELDDESCR);
                values.Add("FILTERFIELD", entity.FILTERFIELD);
                values.Add("FILTERVALUE", entity.FILTERVALUE);
                values.Add("FLAGS_DEFAULT", entity.FLAGS_DEFAULT);
                values.Add("FLAGS_NOTVALIDFORSELECTION", entity.FLAGS_NOTVALIDFORSELECTION);
                values.Add("FLAGS_DONOTALLOWSELECTION", entity.FLAGS_DONOTALLOWSELECTION);
                values.Add("DOMAIN_SINGLEVALUE", entity.DOMAIN_SINGLEVALUE);
            }

            names = "";
            foreach (dynamic col in values)
            {
                // The comma is added only before the second and later keys, so names has no
                // leading or trailing separator.
                if (names.Length > 0)
                {
                    names = names + ",";
                }
                names += col.Key;
            }
         }

        /// <summary>
        /// values is read through dynamic binding. Each of the fourteen member names must therefore
        /// resolve at run time on the object passed in, and each value must convert to the
        /// property's type.
        /// </summary>
        protected override CfgFeatureFieldValue PrepareEntity(dynamic values)
        {
            CfgFeatureFieldValue obj = new CfgFeatureFieldValue();
            obj.ID = values.ID;
            obj.FEATUREID = values.FEATUREID;
            obj.ORDER = values.ORDER;
            obj.LOCKED = values.LOCKED;
            obj.FIELDID = values.FIELDID;
            obj.FIELDNAME = values.FIELDNAME;
            obj.FIELDVALUE = values.FIELDVALUE;
            obj.FIELDDESCR = values.FIELDDESCR;
            obj.FILTERFIELD = values.FILTERFIELD;
            obj.FILTERVALUE = values.FILTERVALUE;

            obj.FLAGS_DEFAULT = values.FLAGS_DEFAULT;
            obj.FLAGS_NOTVALIDFORSELECTION = values.FLAGS_NOTVALIDFORSELECTION;
            obj.FLAGS_DONOTALLOWSELECTION = values.FLAGS_DONOTALLOWSELECTION;
            obj.DOMAIN_SINGLEVALUE = values.DOMAIN_SINGLEVALUE;

            return obj;
        }

    


        protected CfgFeatureFieldValue FromConfig(ICQResult031 config)
        {
            CfgFeatureFieldValue entity = new CfgFeatureFieldValue();
            // The raw mask is unpacked by ParseFlags into the four boolean properties instead of
            // being stored on the entity.
            int valueflags = config.valueflags;
            entity.ID = config.objectid;
            entity.FEATUREID = config.featureid;
            entity.ORDER = config.order;
            entity.LOCKED = config.locked;
            entity.FIELDID = config.fieldid;
            entity.FIELDNAME = config.fieldname;
            entity.FIELDVALUE = config.fieldvalue;
            entity.FIELDDESCR = config.fielddescr;
            entity.FILTERFIELD = config.filterfield;
            entity.FILTERVALUE = config.filtervalue;

            ParseFlags(valueflags, entity);

            return entity;
        }

        protected ICQResult031 ToConfig(CfgFeatureFieldValue entity)
        {
            ICQResult031 icqConfig = new ICQResult031();

            int valueflags = MergeFlags(entity);

            icqConfig.objectid = entity.ID;
            icqConfig.featureid = entity.FEATUREID;
            icqConfig.order = entity.ORDER;
            icqConfig.locked = entity.LOCKED;
            icqConfig.fieldid = entity.FIELDID;
            icqConfig.fieldname = entity.FIELDNAME;
            icqConfig.fieldvalue = entity.FIELDVALUE;
            icqConfig.fielddescr = entity.FIELDDESCR;
            icqConfig.filterfield = entity.FILTERFIELD;
            icqConfig.filtervalue = entity.FILTERVALUE;
            icqConfig.valueflags = valueflags;

            return icqConfig;
        }

        /// <summary>
        /// Each property is true only when its bit is set. For example, a mask holding only the
        /// DEFAULT and DOMAIN_SINGLEVALUE bits yields FLAGS_DEFAULT and DOMAIN_SINGLEVALUE true and
        /// the other two false.
        /// </summary>
        protected void ParseFlags(int flags, CfgFeatureFieldValue entity)
        {
            entity.FLAGS_DEFAULT = (flags & ICQConfigValueFlags.DEFAULT) != 0;
            entity.FLAGS_NOTVALIDFORSELECTION = (flags & ICQConfigValueFlags.NOTVALIDFORSELECTION) != 0;
            entity.FLAGS_DONOTALLOWSELECTION = (flags & ICQConfigValueFlags.DONOTALLOWSELECTION) != 0;
            entity.DOMAIN_SINGLEVALUE = (flags & ICQConfigValueFlags.DOMAIN_SINGLEVALUE) != 0;
        }

        /// <summary>
        /// This is the inverse of ParseFlags. Because the mask starts at 0, any bits in valueflags
        /// outside these four are dropped when a record goes through FromConfig and then ToConfig.
        /// </summary>
        protected int MergeFlags(CfgFeatureFieldValue entity)
        {
            int valueflags = 0;
            valueflags |= (entity.FLAGS_DEFAULT) ? ICQConfigValueFlags.DEFAULT : 0;
            valueflags |= (entity.FLAGS_NOTVALIDFORSELECTION) ? ICQConfigValueFlags.NOTVALIDFORSELECTION : 0;
            valueflags |= (entity.FLAGS_DONOTALLOWSELECTION) ? ICQConfigValueFlags.DONOTALLOWSELECTION : 0;
            valueflags |= (entity.DOMAIN_SINGLEVALUE) ? ICQConfigValueFlags.DOMAIN_SINGLEVALUE : 0;
            return valueflags;
        }
        #endregion
    }
}
