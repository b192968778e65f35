/*
 * Converts feature-field configuration records between the wrapper's ICQResult030 shape and
 * CfgFeatureField entities, and between entities and name/value sets. Reads go through
 * GetByQueryData, which maps each record with FromConfig and then sorts the list. Writes build a
 * one-record ICQResult with ToConfig and pass it to SetConfigEx. One packed integer on the record
 * holds eight boolean options and a four-bit key value; ParseFlags unpacks it and MergeFlags
 * repacks it, so the two must stay mirror images. PrepareNamesAndValuesEx and PrepareEntity use
 * the same twenty keys in both directions.
 */
using System;
using System.Collections.Generic;
using BrideRo.Classes;
using ICQClient.Classes;
using System.Data.SQLite;
using System.Dynamic;

namespace ICQClient.Domain.Dao
{
    /// <summary>
    /// DAO for feature-field rows, built on the generic config base with the entity type fixed to
    /// CfgFeatureField.
    /// </summary>
    public class CfgFeatureFieldDao : CfgDao<CfgFeatureField>
    {
        /// <summary>
        /// Sets the table name and object-type code after the base constructor has taken the
        /// connection.
        /// </summary>
        public CfgFeatureFieldDao(SQLiteConnection connection)
            : base(connection)
        {
            this.m_tableName = "ICQ030";
            this.m_objectType = 48;
        }

        /// <summary>
        /// Comparison for List.Sort that orders by FEATUREID, then ORDER, then FIELDNAME, returning
        /// negative, zero or positive. Null or empty names are replaced by "-" before comparing, so
        /// they compare equal to each other and CompareTo never runs on null. Example: feature 3
        /// order 1 sorts before feature 3 order 2 whatever their names, because 1 - 2 = -1 decides
        /// before the names are looked at.
        /// </summary>
        private static int GetByQueryData_Sort(CfgFeatureField objA, CfgFeatureField objB)
        {
            int ret;
            string nameA;
            string nameB;
            ret = objA.FEATUREID - objB.FEATUREID;
            if (ret == 0)
            {
                ret = objA.ORDER - objB.ORDER;
                if (ret == 0)
                {
                    nameA = objA.FIELDNAME;
                    if (string.IsNullOrEmpty(nameA))
                    {
                        nameA = "-";
                    }
                    nameB = objB.FIELDNAME;
                    if (string.IsNullOrEmpty(nameB))
                    {
                        nameB = "-";
                    }
                    ret = nameA.CompareTo(nameB);
                }
            }
            return ret;
        }

        /// <summary>
        /// queryData is not consulted here: every record in configs_030 is converted and the whole
        /// list is ordered with the comparison above. An empty configs_030 yields an empty list.
        /// </summary>
        protected override List<CfgFeatureField> GetByQueryData(ICQResult icqConfig, QueryData queryData)
        {
            List<CfgFeatureField> cfgFeatureFields = new List<CfgFeatureField>();
            foreach (ICQResult030 config in icqConfig.configs_030)
            {
                cfgFeatureFields.Add(this.FromConfig(config));
            }
            cfgFeatureFields.Sort(GetByQueryData_Sort);
            return cfgFeatureFields;
        }

        /// <summary>
        /// Returns 1 after the wrapper accepts the record and 0 when no wrapper is available after
        /// CheckWrapper. Any exception from building or sending the record propagates to the
        /// caller.
        /// </summary>
        public override int Insert(CfgFeatureField entity)
        {
            int row = 0;
            this.CheckWrapper();
            if (this.m_icqWrapper != null)
            {
                try
                {
                    ICQResult icqResult = new ICQResult();
                    ICQResult030 config = this.ToConfig(entity);
                    // objectid is forced to 0 so the record is sent as new whatever ID the entity
                    // already carries; this is the only difference from Update.
                    config.objectid = 0;
                    icqResult.configs_030.Add(config);
                    this.m_icqWrapper.SetConfigEx(ref icqResult);
                    row = 1;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return row;
        }

        /// <summary>
        /// Same flow as Insert but keeps entity.ID as objectid, so the record sent names an
        /// existing object. Returns 1 on success and 0 when no wrapper is available.
        /// </summary>
        public override int Update(CfgFeatureField entity)
        {
            int row = 0;
            this.CheckWrapper();
            if (this.m_icqWrapper != null)
            {
                try
                {
                    ICQResult icqResult = new ICQResult();
                    ICQResult030 config = this.ToConfig(entity);
                    icqResult.configs_030.Add(config);
                    this.m_icqWrapper.SetConfigEx(ref icqResult);
                    row = 1;
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return row;
        }

        /// <summary>
        /// This variant always asks PrepareNamesAndValuesEx for database fields only.
        /// </summary>
        protected override void PrepareNamesAndValues(CfgFeatureField entity, ref string names, ref object values)
        {
            this.PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        /// <summary>
        /// Fills values with a new dictionary keyed by the entity's column names and returns those
        /// keys, comma-joined, in names. Example: with the keys added below, names begins
        /// "ID,FEATUREID,ORDER". The booleans are stored as separate entries here, not as the
        /// packed flag integer that ToConfig builds.
        /// </summary>
        protected override void PrepareNamesAndValuesEx(CfgFeatureField entity, bool dbFieldsOnly, ref string names, ref dynamic values)
        {
            if (entity != null)
            {
                dynamic valuesDyn;
                // Any object passed in through values is replaced, not added to.
                values = new Dictionary<string, object>();

                valuesDyn = values;
                valuesDyn.Add("ID", entity.ID);
                valuesDyn.Add("FEATUREID", entity.FEATUREID);
                valuesDyn.Add("ORDER", entity.ORDER);
                valuesDyn.Add("LOCKED", entity.LOCKED);
                valuesDyn.Add("FIELDID", entity.FIELDID);
                valuesDyn.Add("FIELDNAME", entity.FIELDNAME);
                valuesDyn.Add("FIELDVALUE", entity.FIELDVALUE);
                valuesDyn.Add("FIELDDESCR", entity.FIELDDESCR);
                valuesDyn.Add("FIELDNOTE", entity.FIELDNOTE);
                valuesDyn.Add("FIELDTYPE", entity.FIELDTYPE);
                valuesDyn.Add("FIELDSIZE", entity.FIELDSIZE);
                valuesDyn.Add("VALUE_CANBENULL", entity.VALUE_CANBENULL);
                valuesDyn.Add("VALUE_CANBEEMPTY", entity.VALUE_CANBEEMPTY);
                valuesDyn.Add("VALUE_ALLOWANYSIZE", entity.VALUE_ALLOWANYSIZE);
                valuesDyn.Add("TYPE_KEYFIELD", entity.TYPE_KEYFIELD);
                valuesDyn.Add("MODE_COMBO", entity.MODE_COMBO);
                valuesDyn.Add("MODE_FORMULA", entity.MODE_FORMULA);
                valuesDyn.Add("FLAGS_OPTIONAL", entity.FLAGS_OPTIONAL);
                valuesDyn.Add("FLAGS_MUSTBEINORDER", entity.FLAGS_MUSTBEINORDER);
                valuesDyn.Add("KEYUSERDEFINEDVALUE", entity.KEYUSERDEFINEDVALUE);
            }

            names = "";
            // Adds a separator only once names is non-empty, so the list has no leading or
            // trailing comma. The key order follows the dictionary's enumeration.
            foreach (var kvp in values)
            {
                if (names.Length > 0)
                { names += ","; }
                names += kvp.Key;
            }
        }

        /// <summary>
        /// Inverse of PrepareNamesAndValuesEx. values is read through dynamic member access, so it
        /// must expose each of the twenty members under these exact names, with values assignable
        /// to the entity's property types. This binding is checked only at run time.
        /// </summary>
        protected override CfgFeatureField PrepareEntity(dynamic values)
        {
            CfgFeatureField feature = new CfgFeatureField();
            feature.ID = values.ID;
            feature.FEATUREID = values.FEATUREID;
            feature.ORDER = values.ORDER;
            feature.LOCKED = values.LOCKED;
            feature.FIELDID = values.FIELDID;
            feature.FIELDNAME = values.FIELDNAME;
            feature.FIELDVALUE = values.FIELDVALUE;
            feature.FIELDDESCR = values.FIELDDESCR;
            feature.FIELDNOTE = values.FIELDNOTE;
            feature.FIELDTYPE = values.FIELDTYPE;
            feature.FIELDSIZE = values.FIELDSIZE;
            feature.VALUE_CANBENULL = values.VALUE_CANBENULL;
            feature.VALUE_CANBEEMPTY = values.VALUE_CANBEEMPTY;
            feature.VALUE_ALLOWANYSIZE = values.VALUE_ALLOWANYSIZE;
            feature.TYPE_KEYFIELD = values.TYPE_KEYFIELD;
            feature.MODE_COMBO = values.MODE_COMBO;
            feature.MODE_FORMULA = values.MODE_FORMULA;
            feature.FLAGS_OPTIONAL = values.FLAGS_OPTIONAL;
            feature.FLAGS_MUSTBEINORDER = values.FLAGS_MUSTBEINORDER;
            feature.KEYUSERDEFINEDVALUE = values.KEYUSERDEFINEDVALUE;
            return feature;
        }

        /// <summary>
        /// Copies the record's scalar fields one to one and leaves the boolean options and key
        /// value to ParseFlags, which decodes them from fieldflags.
        /// </summary>
        protected CfgFeatureField FromConfig(ICQResult030 config)
        {
            CfgFeatureField cfgFeatureField = new CfgFeatureField();
            int fieldflags = config.fieldflags;
            cfgFeatureField.ID = config.objectid;
            cfgFeatureField.FEATUREID = config.featureid;
            cfgFeatureField.ORDER = config.order;
            cfgFeatureField.LOCKED = config.locked;
            cfgFeatureField.FIELDID = config.fieldid;
            cfgFeatureField.FIELDNAME = config.fieldname;
            cfgFeatureField.FIELDVALUE = config.fieldvalue;
            cfgFeatureField.FIELDDESCR = config.fielddescr;
            cfgFeatureField.FIELDNOTE = config.fieldnote;
            cfgFeatureField.FIELDTYPE = config.fieldtype;
            cfgFeatureField.FIELDSIZE = config.fieldsize;
            this.ParseFlags(fieldflags, cfgFeatureField);
            return cfgFeatureField;
        }

        /// <summary>
        /// Mirror of FromConfig: MergeFlags packs the booleans and key value into one integer
        /// before the other fields are copied. objectid takes entity.ID, which Insert overrides
        /// afterwards.
        /// </summary>
        protected ICQResult030 ToConfig(CfgFeatureField entity)
        {
            ICQResult030 config = new ICQResult030();
            int fieldflags = this.MergeFlags(entity);
            config.objectid = entity.ID;
            config.featureid = entity.FEATUREID;
            config.order = entity.ORDER;
            config.locked = entity.LOCKED;
            config.fieldid = entity.FIELDID;
            config.fieldname = entity.FIELDNAME;
            config.fielddescr = entity.FIELDDESCR;
            config.fieldvalue = entity.FIELDVALUE;
            config.fieldnote = entity.FIELDNOTE;
            config.fieldtype = entity.FIELDTYPE;
            config.fieldsize = entity.FIELDSIZE;
            config.fieldflags = fieldflags;
            return config;
        }

        /// <summary>
        /// Each boolean is true when its bit is set in flags, and all other bits are ignored. The
        /// four KEY_USERDEFINED bits are summed as 1, 2, 4 and 8, so KEYUSERDEFINEDVALUE ends in
        /// the range 0 to 15. Example: with KEY_USERDEFINED1 and KEY_USERDEFINED4 set, the value is
        /// 1 + 4 = 5.
        /// </summary>
        protected void ParseFlags(int flags, CfgFeatureField entity)
        {
            int keyuserdefinedvalue = 0;
            entity.VALUE_CANBENULL = (flags & ICQConfigFieldFlags.VALUE_CANBENULL) != 0;
            entity.VALUE_CANBEEMPTY = (flags & ICQConfigFieldFlags.VALUE_CANBEEMPTY) != 0;
            entity.VALUE_ALLOWANYSIZE = (flags & ICQConfigFieldFlags.VALUE_ALLOWANYSIZE) != 0;
            entity.TYPE_KEYFIELD = (flags & ICQConfigFieldFlags.TYPE_KEYFIELD) != 0;
            entity.MODE_COMBO = (flags & ICQConfigFieldFlags.MODE_COMBO) != 0;
            entity.MODE_FORMULA = (flags & ICQConfigFieldFlags.MODE_FORMULA) != 0;
            entity.FLAGS_OPTIONAL = (flags & ICQConfigFieldFlags.FLAGS_OPTIONAL) != 0;
            entity.FLAGS_MUSTBEINORDER = (flags & ICQConfigFieldFlags.FLAGS_MUSTBEINORDER) != 0;
            if ((flags & ICQConfigFieldFlags.KEY_USERDEFINED1) != 0)
            {
                keyuserdefinedvalue++;
            }
            if ((flags & ICQConfigFieldFlags.KEY_USERDEFINED2) != 0)
            {
                keyuserdefinedvalue += 2;
            }
            if ((flags & ICQConfigFieldFlags.KEY_USERDEFINED4) != 0)
            {
                keyuserdefinedvalue += 4;
            }
            if ((flags & ICQConfigFieldFlags.KEY_USERDEFINED8) != 0)
            {
                keyuserdefinedvalue += 8;
            }
            entity.KEYUSERDEFINEDVALUE = keyuserdefinedvalue;
        }

        /// <summary>
        /// Starts from 0 and ORs in the bit for each true boolean, so false options leave their
        /// bits clear. Only the low four bits of KEYUSERDEFINEDVALUE are read: 5 sets
        /// KEY_USERDEFINED1 and KEY_USERDEFINED4, while 18 keeps only its 2 bit and sets
        /// KEY_USERDEFINED2 alone, so ParseFlags reads it back as 2. Bits of fieldflags outside
        /// these twelve checks are not carried through a FromConfig/ToConfig round trip.
        /// </summary>
        protected int MergeFlags(CfgFeatureField entity)
        {
            int merged = 0;
            if (entity.VALUE_CANBENULL)
            {
                merged |= ICQConfigFieldFlags.VALUE_CANBENULL;
            }
            if (entity.VALUE_CANBEEMPTY)
            {
                merged |= ICQConfigFieldFlags.VALUE_CANBEEMPTY;
            }
            if (entity.VALUE_ALLOWANYSIZE)
            {
                merged |= ICQConfigFieldFlags.VALUE_ALLOWANYSIZE;
            }
            if (entity.TYPE_KEYFIELD)
            {
                merged |= ICQConfigFieldFlags.TYPE_KEYFIELD;
            }
            if (entity.MODE_COMBO)
            {
                merged |= ICQConfigFieldFlags.MODE_COMBO;
            }
            if (entity.MODE_FORMULA)
            {
                merged |= ICQConfigFieldFlags.MODE_FORMULA;
            }
            if (entity.FLAGS_OPTIONAL)
            {
                merged |= ICQConfigFieldFlags.FLAGS_OPTIONAL;
            }
            if (entity.FLAGS_MUSTBEINORDER)
            {
                merged |= ICQConfigFieldFlags.FLAGS_MUSTBEINORDER;
            }
            if ((entity.KEYUSERDEFINEDVALUE & 1) != 0)
            {
                merged |= ICQConfigFieldFlags.KEY_USERDEFINED1;
            }
            if ((entity.KEYUSERDEFINEDVALUE & 2) != 0)
            {
                merged |= ICQConfigFieldFlags.KEY_USERDEFINED2;
            }
            if ((entity.KEYUSERDEFINEDVALUE & 4) != 0)
            {
                merged |= ICQConfigFieldFlags.KEY_USERDEFINED4;
            }
            if ((entity.KEYUSERDEFINEDVALUE & 8) != 0)
            {
                merged |= ICQConfigFieldFlags.KEY_USERDEFINED8;
            }
            return merged;
        }

    }
}
