/*
 * Turns a small text query into a QueryData by scanning space-separated tokens. Each comparison
 * operator takes the nearest non-empty token on its left as the field name and the first suitable
 * token on its right as the literal; LIMIT and OFFSET take the first integer after them. Example:
 * "(Age >= 18) AND Name LIKE '%jo%' LIMIT 10" yields Age >= 18L and Name LIKE "%jo%", with limit
 * 10 and offset null. Words such as AND are only read as neighbours, and the conditions are always
 * combined with AND by QueryData.Match.
 */
using System;
using System.Linq;

namespace ICQClient.Classes
{
    public class QueryParser
    {
        public static QueryData ParseQuery(string query)
        {
            QueryData Result = new QueryData();
            try
            {
                // A null or empty query gives a single empty token, so the result has no
                // conditions and null limit and offset.
                if (string.IsNullOrEmpty(query))
                {
                    query = "";
                }
                query = query.Trim();
                // Splitting on single spaces turns repeated spaces into empty tokens, which the
                // neighbour scans skip. A quoted literal containing a space is split into pieces
                // and is not recognised as one value.
                var queryPortions = query.Split(' ');
                string operatorKey;
                int i, limit = queryPortions.Count();
                string sLeft;
                for (i = 0; i < limit; i++)
                {
                    operatorKey = queryPortions[i];
                    // Upper-casing lets "like" match, and the upper-cased form is what gets stored
                    // as operatorName.
                    operatorKey = operatorKey.ToUpper();

                    // Подготавливаем структуру поиска
                    if (string.Compare(operatorKey, "=") == 0 ||
                        string.Compare(operatorKey, "<>") == 0 ||
                        string.Compare(operatorKey, ">") == 0 ||
                        string.Compare(operatorKey, ">=") == 0 ||
                        string.Compare(operatorKey, "<") == 0 ||
                        string.Compare(operatorKey, "<=") == 0 ||
                        string.Compare(operatorKey, "LIKE") == 0)
                    {
                        sLeft = "";
                        // An operator with no non-empty token before it, or no usable literal
                        // after it, is dropped without error.
                        if (Parser_GetLeftNotEmpty(queryPortions, i, ref sLeft))
                        {
                            object oRight = null;
                            if (Parser_GetRightNotEmpty(queryPortions, i, ref oRight))
                            {
                                QueryDataField queryField = new QueryDataField();
                                queryField.fieldName = sLeft;
                                queryField.fieldValue = oRight;
                                queryField.operatorName = operatorKey;

                                Result.queryFields.Add(queryField);
                            }
                        }
                    }

                    // Подготавливаем структуру поиска
                    if (string.Compare(operatorKey, "LIMIT", true) == 0)
                    {
                        long? nlRight = 0;
                        // The long overload skips non-integer tokens, so "LIMIT x 5" sets limit to
                        // 5; with no integer after LIMIT, limit stays null.
                        if (Parser_GetRightNotEmpty(queryPortions, i, ref nlRight))
                        {
                            Result.limit = nlRight;
                        }
                    }


                    // Подготавливаем структуру поиска
                    if (string.Compare(operatorKey, "OFFSET", true) == 0)
                    {
                        long? nlRight = 0;
                        if (Parser_GetRightNotEmpty(queryPortions, i, ref nlRight))
                        {
                            Result.offset = nlRight;
                        }
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

            return Result;
        }

        /// <summary>
        /// Scans backward from the token before the operator and returns the first non-empty one in
        /// nsValue, minus one leading "(". It returns false only when every earlier token is empty,
        /// as for an operator at the very start.
        /// </summary>
        protected static bool Parser_GetLeftNotEmpty(string[] portions, long splitter, ref string nsValue)
        {
            bool result = false;
            splitter--;
            
            string portion;
            long limit = portions.Count();
            for (long i = splitter; i >= 0; i--)
            {
                portion = portions[i];
                if (!string.IsNullOrEmpty(portion))
                {
                    nsValue = portion;
                    if (nsValue.StartsWith("("))
                    {
                        nsValue = nsValue.Substring(1);
                    }

                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first token after the operator that parses as a long; non-empty tokens that
        /// do not parse are passed over, up to the end of the array.
        /// </summary>
        protected static bool Parser_GetRightNotEmpty(string[] portions, long splitter, ref long? nlValue)
        {
            bool result = false;
            splitter++;
            
            string portion;
            long limit = portions.Count();
            long lOut;
            for (long i = splitter; i < limit; i++)
            {
                portion = portions[i];
                if (!string.IsNullOrEmpty(portion))
                {
                    if (!long.TryParse(portion, out lOut))
                    {
                        continue;
                    }
                    else
                    {
                        nlValue = lOut;

                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Literal rules, in order: one trailing ")" is removed; text wrapped in single quotes
        /// becomes a string without the quotes; a token holding ',' or '.' must parse as a double
        /// in the current culture; anything else must parse as a long. A token that fails its rule
        /// is skipped and the next one tried, so in "= abc 7" the literal is 7L.
        /// </summary>
        protected static bool Parser_GetRightNotEmpty(string[] portions, long splitter, ref object noValue)
        {
            bool result = false;
            splitter++;

            string portion;
            long limit = portions.Count();
            double douOut;
            long lOut;
            for (long i = splitter; i < limit; i++)
            {
                portion = portions[i];
                if (!string.IsNullOrEmpty(portion))
                {
                    if (portion.EndsWith(")"))
                    {
                        portion = portion.Substring(0, portion.Length - 1);
                    }

                    // The token "'" alone is no quoted string and is skipped.
                    if (portion.Length > 1 && portion.StartsWith("'") && portion.EndsWith("'"))
                    {
                        noValue = portion.Substring(1, portion.Length - 2);
                        result = true;
                        
                        break;
                    }
                    else if (portion.IndexOfAny(new char[] { ',', '.' }) >= 0)
                    {
                        if (double.TryParse(portion, out douOut))
                        {
                            noValue = douOut;
                            result = true;
                            
                            break;
                        }
                    }
                    else if (long.TryParse(portion, out lOut))
                    {
                        noValue = lOut;
                        result = true;
                        
                        break;
                    }
                }
            }

            return result;
        }
    }
}
