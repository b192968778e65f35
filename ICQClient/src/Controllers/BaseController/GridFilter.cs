/*
 * Converts grid filter and sort settings posted as JSON into a WHERE and ORDER BY text fragment.
 * SetFilter and SetSorter deserialize the JSON into clause and sort lists kept on the handler, and
 * GetWhereString must be called after them to build the text from those lists. The result combines
 * a caller-given base condition with one condition per usable clause. Field and property names
 * with characters other than word characters, dots and square brackets are skipped, numeric values
 * must be invariant-culture numbers, and apostrophes are stripped from every value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;


using Newtonsoft.Json.Linq;

using ICQClient.Classes;

namespace ICQClient.Controllers.BaseController
{
    /// <summary>
    /// One filter clause as sent by the grid: type selects numeric or string handling, comparison
    /// the operator, and value the literal.
    /// </summary>
    public class GridClauseDefinition
    {
        public string type { get; set; }

        public string field { get; set; }

        public string comparison { get; set; }

        protected string mValue;
        /// <summary>
        /// Every read removes all apostrophes, so "O'Neil" reads as "ONeil". The text
        /// "&lt;null&gt;" in any letter case reads as null, which GetWhereString turns into IS NULL
        /// for string clauses.
        /// </summary>
        public string value
        {
            get
            {
                string retvalue = mValue;
                if (!string.IsNullOrEmpty(retvalue))
                {
                    retvalue = retvalue.Replace("'", "");
                }

                if (string.Compare(retvalue, "<null>", true) == 0)
                {
                    retvalue = null;
                }

                return retvalue;
            }
            set
            {
                mValue = value;
            }
        }

        public GridClauseDefinition()
        {
            // A clause that omits comparison gets a substring match.
            this.comparison = "LIKE";
        }
    }

    public class GridSortDefinition
    {
        public string property { get; set; }
        public string direction { get; set; }
    }

    public class GridFiltersDefinition
    {
        public List<GridClauseDefinition> clauses;
        public List<GridSortDefinition> sorts;

        public GridFiltersDefinition()
        {
            clauses = new List<GridClauseDefinition>();
            sorts = new List<GridSortDefinition>();
        }
    }

    public class GridFilterHandler
    {
        protected List<GridClauseDefinition> m_clauseDefinitions;
        protected List<GridSortDefinition> m_sortDefinitions;

        public GridFilterHandler()
        {
            m_clauseDefinitions = new List<GridClauseDefinition>();
            m_sortDefinitions = new List<GridSortDefinition>();
        }

        /// <summary>
        /// Replaces the current clauses on each call. Only a JSON array such as
        /// [{'type':'string','field':'Name','value':'jo'}] is accepted: it is wrapped as the
        /// clauses member of an object and deserialized. Any other input, or JSON that fails to
        /// parse, leaves the clause list empty.
        /// </summary>
        public void SetFilter(string filter)
        {
            m_clauseDefinitions = new List<GridClauseDefinition>();
            GridFiltersDefinition def = new GridFiltersDefinition();

            try
            {
                // если это массив
                if (!string.IsNullOrEmpty(filter) && filter.StartsWith("[") && filter.EndsWith("]"))
                {
                    filter = "{ 'clauses': " + filter + " }";
                    def = JSONHelper.Deserialize<GridFiltersDefinition>(filter);

                    foreach (var c in def.clauses)
                    {
                        m_clauseDefinitions.Add(c);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the current sorts on each call. An array is wrapped as the sorts member, and
        /// any other non-empty text is deserialized as a whole object whose sorts list is used.
        /// Invalid JSON leaves no sorts.
        /// </summary>
        public void SetSorter(string sorter)
        {
            m_sortDefinitions = new List<GridSortDefinition>();
            GridFiltersDefinition def = new GridFiltersDefinition();

            try
            {
                if (!string.IsNullOrEmpty(sorter))
                {
                    if (sorter.StartsWith("[") && sorter.EndsWith("]"))
                    {
                        sorter = "{ 'sorts': " + sorter + " }";
                    }

                    def = JSONHelper.Deserialize<GridFiltersDefinition>(sorter);

                    foreach (var c in def.sorts)
                    {
                        m_sortDefinitions.Add(c);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts a non-empty name made only of \w characters (letters, digits, underscore), dots
        /// and square brackets, such as t.[Name]; names with spaces, quotes or operators are
        /// rejected.
        /// </summary>
        protected static bool IsSafeIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w\.\[\]]+$");
        }

        protected static bool IsNumber(string value)
        {
            double number;
            // Invariant culture makes "1.5" valid and "1,5" invalid whatever the server locale.
            // NumberStyles.Float allows a sign and an exponent but no thousands separators.
            return !string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// filter and sorter choose whether the clause and sort lists are used, and whereBase is
        /// wrapped in parentheses and joined to the clauses with AND. Example: whereBase "Deleted =
        /// 0", a numeric clause Age gt 18 and a sort Name DESC give " WHERE  (Deleted = 0)  AND
        /// (Age &gt; 18) ORDER BY  Name DESC". With nothing to add, the result is an empty string.
        /// </summary>
        public string GetWhereString(string whereBase, bool filter, bool sorter)
        {
            string getWhere = "";
            string res = "";
            string ord = "";
            if (!string.IsNullOrEmpty(whereBase))
            {
                res = " (" + whereBase + ") ";
            }

            if (filter)
            {
                foreach (GridClauseDefinition c in m_clauseDefinitions)
                {
                    if (!IsSafeIdentifier(c.field))
                    {
                        continue;
                    }

                    switch (c.type)
                    {
                        case "numeric":
                            // A non-numeric value drops the whole clause: this break leaves the
                            // type switch with getWhere empty.
                            if (!IsNumber(c.value))
                            {
                                getWhere = "";
                                break;
                            }
                            // Only gt and lt are distinct; eq, a missing comparison or any other
                            // value produce equality.
                            switch (c.comparison)
                            {
                                case "gt":
                                    getWhere = " (" + c.field + " > " + c.value + ")";
                                    break;
                                case "lt":
                                    getWhere = " (" + c.field + " < " + c.value + ")";
                                    break;
                                case "eq":
                                default:
                                    getWhere = " (" + c.field + " = " + c.value + ")";
                                    break;
                            }
                            break;
                        case "string":
                            if (c.value == null)
                            {
                                getWhere = " (" + c.field + " IS NULL)";
                            }
                            else
                            {
                                // LIKE with a non-empty value matches as a substring, LIKE with an
                                // empty value becomes equality with the empty string, and every
                                // other comparison is an exact string match.
                                switch (c.comparison)
                                {
                                    case "LIKE":
                                        if (!string.IsNullOrEmpty(c.value))
                                        {
                                            getWhere = " (" + c.field + " LIKE '%" + c.value + "%')";
                                        }
                                        else
                                        {
                                            getWhere = " (" + c.field + " = '')";
                                        }
                                        break;

                                    default:
                                        getWhere = " (" + c.field + " = '" + c.value + "')";
                                        break;
                                }
                            }
                            break;
                        // Types other than numeric and string, or a missing type, add nothing.
                        default:
                            getWhere = "";
                            break;
                    }

                    // getWhere is reassigned in every branch above, so a clause that yields
                    // nothing never reuses the previous clause's text.
                    if (getWhere.Length > 0)
                    {
                        if (res.Length > 0)
                        {
                            res += " AND ";
                        }
                        res += getWhere;
                    }
                }
            }

            if (sorter)
            {
                foreach (GridSortDefinition s in m_sortDefinitions)
                {
                    if (!IsSafeIdentifier(s.property))
                    {
                        continue;
                    }

                    getWhere = " " + s.property;
                    // Only the exact upper-case "DESC" adds a direction; "desc", "ASC" or no
                    // direction leave the column in SQL's default ascending order.
                    if (s.direction == "DESC")
                    {
                        getWhere += " " + s.direction;
                    }

                    if (getWhere.Length > 0)
                    {
                        if (ord.Length > 0)
                        {
                            ord += ", ";
                        }
                        ord += getWhere;
                    }
                }
            }

            if (res.Length > 0)
            {
                res = " WHERE " + res;
            }
            if (ord.Length > 0)
            {
                ord = " ORDER BY " + ord;
            }

            return res + ord;
        }
    }
}
