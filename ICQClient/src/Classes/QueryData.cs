/*
 * In-memory filter model filled by the query parser. QueryData holds the parsed conditions plus
 * optional limit and offset, and its Match checks an entity against every condition through
 * reflection on the entity's public properties. Each QueryDataField compares one property value
 * with its literal, numerically for value types and as text otherwise. limit and offset are only
 * carried here; Match does not apply them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ICQClient.Classes
{
    public class QueryDataField
    {
        public string fieldName { get; set; }
        public string operatorName { get; set; }
        public object fieldValue { get; set; }

        /// <summary>
        /// fieldValue must not be null. A null value matches no condition. Unknown operators give
        /// false.
        /// </summary>
        public bool Match(object value)
        {
            bool result = false;

            if (value == null)
                return result;

            var vType = value.GetType();

            string sValue1 = value.ToString();
            string sValue2 = fieldValue.ToString();

            // Value types, bool included, are compared as doubles parsed in the current culture.
            // Text that does not parse counts as 0, and the text "True" counts as 1. So a bool
            // property true against a parsed literal 1 compares 1 with 1, and "=" succeeds.
            if (vType.IsValueType) // simple
            {
                double dV1;
                if (!double.TryParse(sValue1, out dV1))
                {
                    dV1 = 0;
                }

                double dV2;
                if (!double.TryParse(sValue2, out dV2))
                {
                    dV2 = 0;
                }
                if (sValue1 == Boolean.TrueString)
                {
                    dV1 = 1;
                }
                if (sValue2 == Boolean.TrueString)
                {
                    dV2 = 1;
                }

                switch (this.operatorName)
                {
                    case "=":
                        // An absolute difference below double.Epsilon occurs only when the two
                        // finite doubles are equal, so this is an exact equality test.
                        dV1 = Math.Abs(dV1 - dV2);
                        result = (dV1 < double.Epsilon);
                        break;

                    case "<>":
                        dV1 = Math.Abs(dV1 - dV2);
                        result = !(dV1 < double.Epsilon);

                        break;

                    case ">":
                        result = (dV1 > dV2);
                        break;

                    case ">=":
                        result = (dV1 >= dV2);
                        break;

                    case "<":
                        result = (dV1 < dV2);
                        break;

                    case "<=":
                        result = (dV1 <= dV2);
                        break;
                }
            }
            else // other
            {
                // Reference types such as strings support only "=" and "LIKE"; any other operator
                // leaves result false. "=" is a case-sensitive string.Compare of the ToString
                // texts.
                switch (this.operatorName)
                {
                    case "=":
                        result = string.Compare(sValue1, sValue2) == 0;
                        break;

                    case "LIKE":
                        // LIKE drops every % and then tests for a case-sensitive substring, so
                        // "%ann%" and "ann" both match "Joanna". A pattern reduced to "" matches
                        // any non-null value.
                        sValue2 = sValue2.Replace("%", "");
                        result = sValue1.IndexOf(sValue2) >= 0;

                        break;
                }
            }

            return result;
        }
    }

    public class QueryData
    {
        public long? limit { get; set; }
        public long? offset { get; set; }
        public List<QueryDataField> queryFields { get; set; }

        public QueryData()
        {
            queryFields = new List<QueryDataField>();
        }

        /// <summary>
        /// Conditions are combined with AND: once a field fails, result stays false. A condition
        /// whose fieldName matches no public member, or a member that is not a readable property,
        /// is ignored. An empty queryFields list therefore matches every entity. entity must not be
        /// null.
        /// </summary>
        public bool Match(object entity)
        {
            var bindingFlags = BindingFlags.Instance | BindingFlags.Public;
            var type = entity.GetType();

            var eEntInfo = type.GetMembers(bindingFlags);
            PropertyInfo pro;

            string sFName;
            object oValue;
            bool result = true;
            foreach (var qField in this.queryFields)
            {
                sFName = qField.fieldName;

                foreach (var eEnt in eEntInfo)
                {
                    // Names are compared case-insensitively. The break below leaves only this
                    // member loop, so later conditions are still evaluated but cannot restore
                    // true.
                    if (string.Compare(sFName, eEnt.Name, true) == 0)
                    {
                        pro = type.GetProperty(eEnt.Name, bindingFlags);
                        if (pro != null && pro.CanRead)
                        {
                            oValue = pro.GetValue(entity, null);

                            if (!qField.Match(oValue))
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
            }


            return result;
        }
    }
}
