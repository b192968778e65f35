/*
 * Wraps Newtonsoft.Json to turn objects into indented JSON text and back; both directions keep
 * null values and handle dates in ISO 8601 form through IsoDateTimeConverter. The two
 * GetPropertiesToExclude overloads use reflection over the public properties of T to list property
 * names to leave out when applying deserialized data. The second overload also consults the posted
 * JSON object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ICQClient.Classes
{
    public class JSONHelper
    {
        public static string Serialize<T>(T obj)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            // Ignore skips a reference that would loop back to an object already being written
            // instead of throwing, so object graphs with back-references still serialize.
            settings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
            settings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
            // A null resolver leaves the serializer's default contract handling in place.
            settings.ContractResolver = null;
            settings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

            string s = Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, settings);
            return s;
        }

        public static T Deserialize<T>(string json)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize;
            settings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
            settings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

            T obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, settings);
            return obj;
        }

        /// <summary>
        /// Создает коллекцию объектов которые необходимо исключить
        /// из процесса JSON Deserialize (в основном списки - они всегда пустые).
        /// </summary>
        public static List<String> GetPropertiesToExclude<T>()
        {
            List<string> retValue = new List<string>();

            // Only property types that are exactly a constructed IList<T>, List<T> or
            // IEnumerable<T> are matched, because the generic type definition is compared
            // directly; arrays, ICollection<T> and classes derived from List<T> are not listed.
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if (prop.PropertyType.IsGenericType)
                {
                    if (prop.PropertyType.GetGenericTypeDefinition() == typeof(IList<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ||
                        prop.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    {
                        retValue.Add(prop.Name);
                    }
                }
            }

            return retValue;
        }

        public static List<String> GetPropertiesToExclude<T>(Newtonsoft.Json.Linq.JObject formdata)
        {
            List<string> retValue = new List<string>();

            // Besides list-typed properties, a property is listed when its type is declared in T's
            // namespace, or when formdata is non-null and has no property of that name. A null
            // formdata disables that last test, so only the type checks apply.
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
            {
                // This test comes first, so such a property is listed whatever formdata holds.
                if (prop.PropertyType.Namespace == typeof(T).Namespace )
                {
                    retValue.Add(prop.Name);
                }
                else if (
                    (prop.PropertyType.IsGenericType &&
                    (prop.PropertyType.GetGenericTypeDefinition() == typeof(IList<>) ||
                    prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ||
                    prop.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>))) ||
                    (formdata != null && formdata.Property(prop.Name) == null))
                {
                    retValue.Add(prop.Name);
                }
            }

            return retValue;
        }
    }
}
