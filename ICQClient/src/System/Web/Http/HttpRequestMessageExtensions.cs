/*
 * Adds helpers to HttpRequestMessage for reading query-string values, headers and cookies. The
 * single-item lookups return null when the item is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace System.Web.Http {

    public static class HttpRequestMessageExtensions {

        public static Dictionary<string, string> GetQueryStrings(this HttpRequestMessage request) {
            // Keys are compared without regard to case, so ?a=1&A=2 makes ToDictionary throw on
            // the duplicate key.
            return request.GetQueryNameValuePairs()
                .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static string GetQueryString(this HttpRequestMessage request, string key) {
            // IEnumerable<KeyValuePair<string,string>> - right!
            var queryStrings = request.GetQueryNameValuePairs();
            if (queryStrings == null) return null;

            // With no match, FirstOrDefault gives a default pair whose Value is null.
            var match = queryStrings.FirstOrDefault(kv => string.Compare(kv.Key, key, true) == 0);
            // An empty value is also returned as null.
            if (string.IsNullOrEmpty(match.Value)) return null;

            return match.Value;
        }

        public static string GetHeader(this HttpRequestMessage request, string key) {
            // IEnumerable<string>
            IEnumerable<string> keys = null;
            if (!request.Headers.TryGetValues(key, out keys))
                return null;

            // When the header appears more than once, only its first value is returned.
            return keys.First();
        }

        public static string GetCookie(this HttpRequestMessage request, string cookieName) {
            // GetCookies returns the Cookie headers that hold this name; the value is taken from
            // the first of them.
            var cookie = request.Headers.GetCookies(cookieName).FirstOrDefault();
            if (cookie != null)
                return cookie[cookieName].Value;

            return null;
        }
    }
}
