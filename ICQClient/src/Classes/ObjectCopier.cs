/*
 * Reflection helpers for moving values between objects and for reading loosely typed values.
 * CopyObjectData walks the target's members and copies each same-named field or property from the
 * source. ObjectGetProperty resolves a dotted property path one segment at a time by recursion.
 * The IfNull methods convert an object to long, int or bool and fall back to a caller-given
 * default when conversion does not succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ICQClient.Classes
{
    public class ObjectCopier
    {
        /// <summary>
        /// Members are enumerated on the target type, so a source member with no counterpart on the
        /// target is ignored, and members that are neither fields nor properties are skipped. Both
        /// objects must be non-null because their runtime types are read at once.
        /// </summary>
        public static void CopyObjectData(object source, object target, string excludedProperties, BindingFlags memberAccess)
        {
            string[] excluded = null;
            if (!string.IsNullOrEmpty(excludedProperties))
            {
                // Entries are not trimmed and matching is case-sensitive. For example, "A, B"
                // excludes A and " B", so a property named B is still copied.
                excluded = excludedProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            Type typeSrc = source.GetType();
            Type typeDest = target.GetType();

            MemberInfo[] miT = typeDest.GetMembers(memberAccess);

            foreach (MemberInfo Field in miT)
            {
                string name = Field.Name;

                // Skip over any property exceptions
                if (!string.IsNullOrEmpty(excludedProperties) && excluded.Contains(name))
                    continue;

                if (Field.MemberType == MemberTypes.Field)
                {
                    // GetField(name) with no flags searches public fields only, unlike the
                    // property lookup below, which uses memberAccess. If the target field cannot
                    // hold the value's type, SetValue throws an ArgumentException.
                    FieldInfo srcField = typeSrc.GetField(name);
                    if (srcField != null)
                    {
                        object srcValue = srcField.GetValue(source);
                        ((FieldInfo)Field).SetValue(target, srcValue);
                    }
                }
                else if (Field.MemberType == MemberTypes.Property)
                {
                    PropertyInfo piTarget = Field as PropertyInfo;
                    PropertyInfo srcField = typeSrc.GetProperty(name, memberAccess);
                    // A property is copied only when the target has a setter and the source a
                    // getter; read-only target properties keep their value.
                    if (srcField != null && piTarget.CanWrite && srcField.CanRead)
                    {
                        object srcValue = srcField.GetValue(source, null);
                        piTarget.SetValue(target, srcValue, null);
                    }
                }
            }
        }

        /// <summary>
        /// For "address.city", the first segment is matched against obj's public properties and its
        /// value is fetched; the call then recurses with "city" on that value. A missing segment or
        /// a null value anywhere along the path yields null, and a null propName throws on Split.
        /// </summary>
        public static object ObjectGetProperty(object obj, string propName)
        {
            object result = null;

            if (obj != null)
            {
                List<PropertyInfo> oList = obj.GetType().GetProperties().ToList();

                string[] propList = propName.Split('.');
                var p = propList[0];
                // ToUpper on both sides makes the match case-insensitive; if two properties differ
                // only in case, the first one returned by GetProperties is taken.
                PropertyInfo prp = oList.Find(p1 => { return p1.Name.ToUpper() == p.ToUpper(); });
                if (prp != null)
                {
                    object o = prp.GetValue(obj, null);
                    if (propList.Length == 1)
                    {
                        result = o;
                    }
                    else
                    {
                        // Rebuilds the rest of the path from the remaining segments joined with
                        // dots, so "a.b.c" continues as "b.c".
                        propName = string.Empty;
                        for (int i = 1; i < propList.Length; i++)
                        {
                            propName += propList[i];
                            if (i < propList.Length - 1)
                            {
                                propName += ".";
                            }
                        }

                        result = ObjectCopier.ObjectGetProperty(o, propName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Парсит long
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="defVal">Если значение или парсинг вернет null то возвратится defVal</param>
        public static long LongIfNull(object value, long defVal)
        {
            long lv;
            long? nullRet = null;

            if (value != null)
            {
                try
                {
                    // The value is converted through ToString. A boxed 12 or the string "12"
                    // parses to 12, while a double 3.5 (text "3.5") or text outside the long range
                    // fails and defVal is returned. The try/catch also covers a ToString override
                    // that throws.
                    if (long.TryParse(value.ToString(), out lv))
                    {
                        nullRet = lv;
                    }
                }
                catch
                {
                }
            }
            if (nullRet == null)
            {
                nullRet = defVal;
            }

            return nullRet.Value;
        }

        /// <summary>
        /// Парсит int
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="defVal">Если значение или парсинг вернет null то возвратится defVal</param>
        public static int IntIfNull(object value, int defVal)
        {
            int iv;
            int? nullRet = null;

            if (value != null)
            {
                try
                {
                    // Same scheme as LongIfNull with the int range: "3000000000" exceeds int and
                    // falls back to defVal.
                    if (int.TryParse(value.ToString(), out iv))
                    {
                        nullRet = iv;
                    }
                }
                catch
                {
                }
            }
            if (nullRet == null)
            {
                nullRet = defVal;
            }

            return nullRet.Value;
        }

        /// <summary>
        /// Парсит bool
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="defVal">Если значение или парсинг вернет null то возвратится defVal</param>
        public static bool BoolIfNull(object value, bool defVal)
        {
            bool? nullRet = null;

            if (value != null)
            {
                try
                {
                    // This is a direct unboxing cast, not parsing, so only a boxed bool converts.
                    // The string "true" or the int 1 raise InvalidCastException, which is caught,
                    // so defVal is returned.
                    nullRet = ((bool)value);
                }
                catch
                {
                }
            }
            if (nullRet == null)
            {
                nullRet = defVal;
            }

            return nullRet.Value;
        }

    }
}
