/*
 * Data classes that carry a test outcome: four flat row types, an aggregate result holding counts
 * and lists of those rows plus errors, and a progress snapshot. JSONHelper serializes and
 * deserializes any of them with Newtonsoft.Json using fixed settings. It also uses reflection to
 * list the names of properties that should be left out, either by collection type alone or also by
 * namespace and by absence from a posted JSON object.
 */
using System.Collections.Generic;
using System.Xml;


using  Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using System.Reflection;


using NPOI;
using NPOI.HSSF.UserModel;



namespace BrideRo.Classes
{
    /// <summary>
    /// Flat row of 020 configuration data; every member is a settable scalar, so it maps directly
    /// to one JSON object.
    /// </summary>
    public class ICQResult020
    {
        public virtual long objectid { get; set; }
        public virtual int featureid { get; set; }
        public virtual int order { get; set; }
        public virtual int locked { get; set; }
        public virtual int parentid { get; set; }
        public virtual int featuretype { get; set; }
        public virtual int featureflags { get; set; }
        public virtual int revision { get; set; }
        public virtual int revisionbase { get; set; }
        public virtual string featurename { get; set; }
        public virtual string featureclass { get; set; }
        public virtual string featuredescr { get; set; }
        public virtual string typeofbase { get; set; }
        public virtual string numero { get; set; }
        public virtual string name { get; set; }
        public virtual string note { get; set; }        
        public virtual int status { get; set; }
        public virtual string competenza { get; set; }
    }


    public class ICQResult030
    {
        public virtual long objectid { get; set; }
        public virtual int featureid { get; set; }
        public virtual int order { get; set; }
        public virtual int locked { get; set; }
        public virtual int fieldid { get; set; }
        public virtual string fieldname { get; set; }
        public virtual string fieldvalue { get; set; }
        public virtual string fielddescr { get; set; }
        public virtual string fieldnote { get; set; }
        public virtual int fieldtype { get; set; }
        public virtual int fieldflags { get; set; }
        public virtual double fieldsize { get; set; }
    }


    public class ICQResult031
    {
        public virtual long objectid { get; set; }
        public virtual int featureid { get; set; }
        public virtual int order { get; set; }
        public virtual int locked { get; set; }
        public virtual int fieldid { get; set; }
        public virtual string fieldname { get; set; }
        public virtual string fieldvalue { get; set; }
        public virtual string fielddescr { get; set; }
        public virtual string filterfield { get; set; }
        public virtual string filtervalue { get; set; }
        public virtual int valueflags { get; set; }
    }

    
    public class ICQResult040
    {
        public virtual long objectid { get; set; }
        public virtual int featureid { get; set; }
        public virtual int order { get; set; }
        public virtual int locked { get; set; }
        public virtual int revision { get; set; }
        public virtual int revisionbase { get; set; }
        public virtual string fieldtypeof1 { get; set; }
        public virtual string fieldvalue1 { get; set; }
        public virtual string fieldtypeof2 { get; set; }
        public virtual string fieldvalue2 { get; set; }
        public virtual string fieldtypeof3 { get; set; }
        public virtual string fieldvalue3 { get; set; }
        public virtual string fieldtypeof4 { get; set; }
        public virtual string fieldvalue4 { get; set; }
        public virtual string strtypeof { get; set; }
        public virtual string numero { get; set; }
        public virtual string name { get; set; }
        public virtual string note { get; set; }        
    }


    /// <summary>
    /// Aggregate returned by the test thread. Each count is a separate property, and nothing in
    /// this class keeps it equal to the length of the matching list.
    /// </summary>
    public class ICQResult {

        public virtual bool success { get; set; }
        public virtual string message { get; set; }

        public virtual int errorcount { get; set; }
        public IList<ICQResultError> errors { get; set; }

        public virtual int configscount_Info { get; set; }
        public virtual int configscount_020 { get; set; }
        public virtual int configscount_030 { get; set; }
        public virtual int configscount_031 { get; set; }
        public virtual int configscount_040 { get; set; }
        public virtual int configscount_Counties { get; set; }


        public IList<ICQResultInfo> configs_Info { get; set; } 
        public IList<ICQResult020> configs_020 { get; set; }
        public IList<ICQResult030> configs_030 { get; set; }
        public IList<ICQResult031> configs_031 { get; set; }
        public IList<ICQResult040> configs_040 { get; set; }
        /// <summary>
        /// A public field rather than a property: Newtonsoft still serializes it, but reflection
        /// over GetProperties, as in JSONHelper, does not see it.
        /// </summary>
        public IList<ICQLicenseComune> configs_Counties;

        /// <summary>
        /// Every list starts empty, so callers can add rows or errors without null checks.
        /// </summary>
        public ICQResult()
        {
            errors = new List<ICQResultError>();
            configs_Info = new List<ICQResultInfo>();
            configs_020 = new List<ICQResult020>();
            configs_030 = new List<ICQResult030>();
            configs_031 = new List<ICQResult031>();
            configs_040 = new List<ICQResult040>();
            configs_Counties = new List<ICQLicenseComune>();
        }

    }
    
    /// <summary>
    /// Progress snapshot with running totals of elements and files, the last error and a completed
    /// flag.
    /// </summary>
    public class ICQStatus {

        public virtual bool success { get; set; }
        public virtual string currentdirectory { get; set; }
        public virtual string currentfile { get; set; }

        public virtual int errorcount { get; set; }
        public virtual string lasterror { get; set; }
        public virtual int lasterrorcode { get; set; }

        public virtual int elementstotal { get; set; }
        public virtual int elementspat { get; set; }

        public virtual int filestotal { get; set; }
        public virtual int filespat { get; set; }

        public virtual bool completed { get; set; }

    }

    public class JSONHelper
    {
        public static string Serialize<T>(T obj)
        {
            // Loops back to an object already being written are skipped, nulls are written
            // explicitly, and a null ContractResolver leaves the default member naming in place.
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                ContractResolver = null
            };
            // Dates are written in ISO 8601 form.
            settings.Converters.Add(new IsoDateTimeConverter());
            string json = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, settings);
            return json;
        }

        public static T Deserialize<T>(string json)
        {
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                NullValueHandling = NullValueHandling.Include
            };
            // The same ISO converter is used on input, so dates written by Serialize can be read
            // back.
            settings.Converters.Add(new IsoDateTimeConverter());          
            T obj = JsonConvert.DeserializeObject<T>(json, settings);
            return obj;
        }

        /// <summary>
        /// Returns the names of public properties whose declared type is exactly IList&lt;&gt;,
        /// List&lt;&gt; or IEnumerable&lt;&gt;; other collection types and arrays are not matched.
        /// For ICQResult this gives six names: errors and the five configs_ lists, but not
        /// configs_Counties, which is a field.
        /// </summary>
        public static List<string> GetPropertiesToExclude<T>()
        {
            List<string> lstProperties = new List<string>();

            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                // The generic check must come first because GetGenericTypeDefinition throws on a
                // non-generic type.
                if (prop.PropertyType.IsGenericType)
                {
                    if (prop.PropertyType.GetGenericTypeDefinition() == typeof(IList<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    {
                        lstProperties.Add(prop.Name);
                     }
                }                
            }
            return lstProperties;
        }

        /// <summary>
        /// Excludes a property when any of three rules holds, checked in this order: its type is in
        /// T's namespace, it is one of the list types above, or formdata is given and has no
        /// property of that name. For ICQResult with formdata {"success":true}, every name except
        /// success is returned.
        /// </summary>
        public static List<string> GetPropertiesToExclude<T>(JObject formdata)
        {
            List<string> lstProperties = new List<string>();

            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                // This catches nested model types from the same namespace, such as ICQResultInfo.
                // A list of them does not match, because its type's namespace is
                // System.Collections.Generic.
                if (prop.PropertyType.Namespace == typeof(T).Namespace)
                {
                    lstProperties.Add(prop.Name);
                    continue;
                }

                if (prop.PropertyType.IsGenericType)
                {
                    if (prop.PropertyType.GetGenericTypeDefinition() == typeof(IList<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    {
                        lstProperties.Add(prop.Name);
                        continue;
                    }
                }

                // When formdata is null only the namespace and collection rules apply, so scalar
                // properties are kept.
                if (formdata != null)
                {
                    JProperty hasVal = formdata.Property(prop.Name);
                    if (hasVal == null)
                    {
                        lstProperties.Add(prop.Name);
                        continue;
                    }
                }
            }
            return lstProperties;
        }

    }
}
