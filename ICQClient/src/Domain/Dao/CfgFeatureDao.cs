/*
 * Converts feature configuration records between the ICQResult020 form used by the config wrapper
 * and CfgFeature entities, and between entities and name/value bags. Reads go through
 * GetByQueryData, which converts every configs_020 entry with FromConfig and sorts the list by
 * parent id, then name. Insert and Update each wrap one ToConfig result in a fresh ICQResult and
 * pass it to the wrapper's SetConfigEx. The boolean mode and flag properties share a single
 * featureflags integer, packed by MergeFlags and unpacked by ParseFlags, so those two methods must
 * keep the same property-to-bit pairs.
 */
namespace ICQClient.Domain.Dao
{
    using System.Collections.Generic;
    using Classes;
    using BrideRo.Classes;

    public class CfgFeatureDao : CfgDao<CfgFeature>
    {
        /// <summary>
        /// Sets the base class's table name and object type for this entity kind.
        /// </summary>
        public CfgFeatureDao(System.Data.SQLite.SQLiteConnection connection)
            : base(connection)
        {
            m_tableName = "ICQ020";
            m_objectType = 32;
        }

        /// <summary>
        /// Comparison for List.Sort that groups features by parent id, then orders them by name
        /// within a parent.
        /// </summary>
        private static int GetByQueryData_Sort(CfgFeature objA, CfgFeature objB)
        {
            int ret;
            // Subtraction gives the sign of the order: parents 3 and 5 give -2, so the feature
            // under parent 3 comes first.
            if ((ret = objA.PARENTID - objB.PARENTID) != 0)
            {
                return ret;
            }

            string nameA = objA.FEATURENAME;
            // Null or empty names are replaced with "-" so CompareTo is never called on null, and
            // such features sort as if named "-".
            if (string.IsNullOrEmpty(nameA))
            {
                nameA = "-";
            }
            string nameB = objB.FEATURENAME;
            if (string.IsNullOrEmpty(nameB))
            {
                nameB = "-";
            }
            // string.CompareTo uses the current culture, so the name order can differ between
            // machine cultures.
            return nameA.CompareTo(nameB);
        }

        /// <summary>
        /// Builds the list from the configs_020 entries of an already fetched result; queryData is
        /// not consulted here.
        /// </summary>
        protected override List<CfgFeature> GetByQueryData(ICQResult icqConfig, QueryData queryData)
        {
            List<CfgFeature> ret = new List<CfgFeature>();
            CfgFeature item;

            foreach (ICQResult020 config in icqConfig.configs_020)
            {
                item = FromConfig(config);
                ret.Add(item);
            }

            // Sorting after conversion means callers get features ordered by parent id and name,
            // not in the order the wrapper returned them.
            ret.Sort(GetByQueryData_Sort);
            
            return ret;
        }

        public override int Insert(CfgFeature entity)
        {
            int ret = 0;
            // CheckWrapper may leave m_icqWrapper null, in which case nothing is sent and 0 is
            // returned.
            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    var result = new ICQResult();
                    var cfg = ToConfig(entity);
                    // The id is cleared so the submitted record carries no existing object id;
                    // this is the only difference from Update.
                    cfg.objectid = 0;
                    result.configs_020.Add(cfg);
                    m_icqWrapper.SetConfigEx(ref result);
                    // The count is 1 whenever SetConfigEx returns without throwing; exceptions
                    // from the wrapper reach the caller.
                    ret = 1; // One inserted row
                }
                catch
                {
                    throw;
                }
            }
            return ret;
        }

        public override int Update(CfgFeature entity)
        {
            int ret = 0;
            CheckWrapper();
            if (m_icqWrapper != null)
            {
                try
                {
                    var result = new ICQResult();
                    var cfg = ToConfig(entity);
                    // Unlike Insert, the entity's ID is kept in objectid, so the submitted record
                    // carries the id of the feature being changed.
                    result.configs_020.Add(cfg);
                    m_icqWrapper.SetConfigEx(ref result);
                    ret = 1; // One updated row
                }
                catch
                {
                    throw;
                }
            }
            return ret;
        }

        protected override void PrepareNamesAndValues(CfgFeature entity, ref string names, ref dynamic values)
        {
            // Delegates with dbFieldsOnly set to true.
            PrepareNamesAndValuesEx(entity, true, ref names, ref values);
        }

        protected override void PrepareNamesAndValuesEx(CfgFeature entity, bool dbFieldsOnly, ref string names, ref dynamic values)
        {
            if (entity != null)
            {
                // Keys match the property names that PrepareEntity reads back, so the two methods
                // must be changed together.
                var aVals = new Dictionary<string, object>();
                aVals.Add("ID", entity.ID);
                aVals.Add("FEATUREID", entity.FEATUREID);
                aVals.Add("ORDER", entity.ORDER);
                aVals.Add("LOCKED", entity.LOCKED);
                aVals.Add("PARENTID", entity.PARENTID);
                aVals.Add("FEATURETYPE", entity.FEATURETYPE);
                aVals.Add("REVISION", entity.REVISION);
                aVals.Add("FEATURENAME", entity.FEATURENAME);
                aVals.Add("FEATURECLASS", entity.FEATURECLASS);
                aVals.Add("FEATUREDESCR", entity.FEATUREDESCR);
                aVals.Add("TYPEOFBASE", entity.TYPEOFBASE);
                aVals.Add("NUMERO", entity.NUMERO);
                aVals.Add("NAME", entity.NAME);
                aVals.Add("NOTE", entity.NOTE);
                aVals.Add("STATUS", entity.STATUS);
                aVals.Add("MODE_MUSTBEPRESENT", entity.MODE_MUSTBEPRESENT);
                aVals.Add("MODE_OPTIONAL", entity.MODE_OPTIONAL);
                aVals.Add("MODE_DONOTIMPORT", entity.MODE_DONOTIMPORT);
                aVals.Add("FLAGS_CHECKONLY", entity.FLAGS_CHECKONLY);
                aVals.Add("FLAGS_CANHAVEEXTRAFIELDS", entity.FLAGS_CANHAVEEXTRAFIELDS);
                aVals.Add("FLAGS_OBSOLETE", entity.FLAGS_OBSOLETE);
                aVals.Add("FLAGS_NAMEOUTOFSPECS", entity.FLAGS_NAMEOUTOFSPECS);
                aVals.Add("FLAGS_IGNOREFEATURE", entity.FLAGS_IGNOREFEATURE);
                aVals.Add("FLAGS_NOMETADATA", entity.FLAGS_NOMETADATA);
                aVals.Add("FLAGS_NOSUMMARYINFO", entity.FLAGS_NOSUMMARYINFO);
                aVals.Add("FLAGS_MUSTBETYPED", entity.FLAGS_MUSTBETYPED);

                // When entity is null, values keeps whatever the caller passed in and names is
                // built from that.
                values = aVals;
            }

            // Joins the keys with commas and no spaces; a bag holding only ID and FEATUREID gives
            // "ID,FEATUREID".
            names = "";
            foreach (var param in values)
            {
                if (names.Length > 0)
                {
                    names += ",";
                }
                names += param.Key;
            }
        }

        /// <summary>
        /// values is read by member name through dynamic binding, so it must expose a member for
        /// every name below with a type assignable to the matching property, or binding fails at
        /// run time.
        /// </summary>
        protected override CfgFeature PrepareEntity(dynamic values)
        {
            var item = new CfgFeature();

            item.ID = values.ID;
            item.FEATUREID = values.FEATUREID;
            item.ORDER = values.ORDER;
            item.LOCKED = values.LOCKED;
            item.PARENTID = values.PARENTID;
            item.FEATURETYPE = values.FEATURETYPE;
            item.REVISION = values.REVISION;
            item.FEATURENAME = values.FEATURENAME;
            item.FEATURECLASS = values.FEATURECLASS;
            item.FEATUREDESCR = values.FEATUREDESCR;
            item.TYPEOFBASE = values.TYPEOFBASE;
            item.NUMERO = values.NUMERO;
            item.NAME = values.NAME;
            item.NOTE = values.NOTE;
            item.STATUS = values.STATUS;
            item.MODE_MUSTBEPRESENT = values.MODE_MUSTBEPRESENT;
            item.MODE_OPTIONAL = values.MODE_OPTIONAL;
            item.MODE_DONOTIMPORT = values.MODE_DONOTIMPORT;
            item.FLAGS_CHECKONLY = values.FLAGS_CHECKONLY;
            item.FLAGS_CANHAVEEXTRAFIELDS = values.FLAGS_CANHAVEEXTRAFIELDS;
            item.FLAGS_OBSOLETE = values.FLAGS_OBSOLETE;
            item.FLAGS_NAMEOUTOFSPECS = values.FLAGS_NAMEOUTOFSPECS;
            item.FLAGS_IGNOREFEATURE = values.FLAGS_IGNOREFEATURE;
            item.FLAGS_NOMETADATA = values.FLAGS_NOMETADATA;
            item.FLAGS_NOSUMMARYINFO = values.FLAGS_NOSUMMARYINFO;
            item.FLAGS_MUSTBETYPED = values.FLAGS_MUSTBETYPED;

            return item;
        }

        /// <summary>
        /// objectid becomes ID, and the single featureflags integer is expanded into the separate
        /// boolean properties by ParseFlags.
        /// </summary>
        protected CfgFeature FromConfig(ICQResult020 config)
        {
            CfgFeature item = new CfgFeature();
            int flags = config.featureflags;

            item.ID = config.objectid;
            item.FEATUREID = config.featureid;
            item.ORDER = config.order;
            item.LOCKED = config.locked;
            item.PARENTID = config.parentid;
            item.FEATURETYPE = config.featuretype;
            item.REVISION = config.revision;
            item.FEATURENAME = config.featurename;
            item.FEATURECLASS = config.featureclass;
            item.FEATUREDESCR = config.featuredescr;
            item.TYPEOFBASE = config.typeofbase;
            item.NUMERO = config.numero;
            item.NAME = config.name;
            item.NOTE = config.note;
            item.STATUS = config.status;
            ParseFlags(flags, item);

            return item;
        }

        /// <summary>
        /// Mirror of FromConfig: ID goes back into objectid and the booleans are packed into
        /// featureflags by MergeFlags.
        /// </summary>
        protected ICQResult020 ToConfig(CfgFeature entity)
        {
            ICQResult020 config = new ICQResult020();
            int flags = MergeFlags(entity);

            config.objectid = entity.ID;
            config.featureid = entity.FEATUREID;
            config.order = entity.ORDER;
            config.locked = entity.LOCKED;
            config.parentid = entity.PARENTID;
            config.featuretype = entity.FEATURETYPE;
            config.featureflags = flags;
            config.revision = entity.REVISION;
            config.featurename = entity.FEATURENAME;
            config.featureclass = entity.FEATURECLASS;
            config.featuredescr = entity.FEATUREDESCR;
            config.typeofbase = entity.TYPEOFBASE;
            config.numero = entity.NUMERO;
            config.name = entity.NAME;
            config.note = entity.NOTE;
            config.status = entity.STATUS;

            return config;
        }

        /// <summary>
        /// Every property is assigned, so earlier values on the entity are overwritten; a flags
        /// value holding only the MODE_OPTIONAL bit sets MODE_OPTIONAL true and the other ten
        /// false.
        /// </summary>
        protected void ParseFlags(int flags, CfgFeature entity)
        {
            entity.MODE_MUSTBEPRESENT = (flags & ICQConfigFeatureFlags.MODE_MUSTBEPRESENT) != 0;
            entity.MODE_OPTIONAL = (flags & ICQConfigFeatureFlags.MODE_OPTIONAL) != 0;
            entity.MODE_DONOTIMPORT = (flags & ICQConfigFeatureFlags.MODE_DONOTIMPORT) != 0;
            // FLAGS_CHECKONLY is read from the MODE_CHECKONLY bit, and MergeFlags writes it back
            // to that same bit.
            entity.FLAGS_CHECKONLY = (flags & ICQConfigFeatureFlags.MODE_CHECKONLY) != 0;
            entity.FLAGS_CANHAVEEXTRAFIELDS = (flags & ICQConfigFeatureFlags.FLAGS_CANHAVEEXTRAFIELDS) != 0;
            entity.FLAGS_OBSOLETE = (flags & ICQConfigFeatureFlags.FLAGS_OBSOLETE) != 0;
            entity.FLAGS_NAMEOUTOFSPECS = (flags & ICQConfigFeatureFlags.FLAGS_NAMEOUTOFSPECS) != 0;
            entity.FLAGS_IGNOREFEATURE = (flags & ICQConfigFeatureFlags.FLAGS_IGNOREFEATURE) != 0;
            entity.FLAGS_NOMETADATA = (flags & ICQConfigFeatureFlags.FLAGS_NOMETADATA) != 0;
            entity.FLAGS_NOSUMMARYINFO = (flags & ICQConfigFeatureFlags.FLAGS_NOSUMMARYINFO) != 0;
            entity.FLAGS_MUSTBETYPED = (flags & ICQConfigFeatureFlags.FLAGS_MUSTBETYPED) != 0;
        }

        protected int MergeFlags(CfgFeature entity)
        {
            // Starting from zero means only bits for true properties are set; bits of the original
            // featureflags outside these eleven constants do not survive a FromConfig and ToConfig
            // round trip.
            int ret = 0;

            if (entity.MODE_MUSTBEPRESENT) ret |= ICQConfigFeatureFlags.MODE_MUSTBEPRESENT;
            if (entity.MODE_OPTIONAL) ret |= ICQConfigFeatureFlags.MODE_OPTIONAL;
            if (entity.MODE_DONOTIMPORT) ret |= ICQConfigFeatureFlags.MODE_DONOTIMPORT;
            if (entity.FLAGS_CHECKONLY) ret |= ICQConfigFeatureFlags.MODE_CHECKONLY;
            if (entity.FLAGS_CANHAVEEXTRAFIELDS) ret |= ICQConfigFeatureFlags.FLAGS_CANHAVEEXTRAFIELDS;
            if (entity.FLAGS_OBSOLETE) ret |= ICQConfigFeatureFlags.FLAGS_OBSOLETE;
            if (entity.FLAGS_NAMEOUTOFSPECS) ret |= ICQConfigFeatureFlags.FLAGS_NAMEOUTOFSPECS;
            if (entity.FLAGS_IGNOREFEATURE) ret |= ICQConfigFeatureFlags.FLAGS_IGNOREFEATURE;
            if (entity.FLAGS_NOMETADATA) ret |= ICQConfigFeatureFlags.FLAGS_NOMETADATA;
            if (entity.FLAGS_NOSUMMARYINFO) ret |= ICQConfigFeatureFlags.FLAGS_NOSUMMARYINFO;
            if (entity.FLAGS_MUSTBETYPED) ret |= ICQConfigFeatureFlags.FLAGS_MUSTBETYPED;

            return ret;
        }
    }
}
