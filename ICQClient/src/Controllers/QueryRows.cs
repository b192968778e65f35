using System.Collections.Generic;

namespace ICQClient.Controllers
{
    /**
     * QUERY CONTROLLER BASE RESULTSET, used in queryrows requests
     */
    public class QueryRows
    {
        /**
         * Result indicator.
         */
        public bool success { get; set; }
        /**
         * Result message (optional).
         */
        public string message { get; set; }
        /**
         * File name (optional).
         */
        public string fileName { get; set; }
        /**
         * Resource proxy url for download (optional).
         */
        public string fileUrl { get; set; }

        /**
         * Requests resultset containing BaseCFG derived Row rows.
         */
        public IEnumerable<object> list { get; set; }

        /**
         * Requests resultset size.
         */
        public long totalCount { get; set; }

        /// <summary>
        /// A new result starts as a failure with no rows, so a caller must set success to true
        /// itself.
        /// </summary>
        public QueryRows()
        {
            success = false;
            message = "";
            list = null;
            totalCount = 0;
        }

        /// <summary>
        /// Marks the result as failed with a generic server-error message; list and totalCount are
        /// left as they are.
        /// </summary>
        public void Default_ServerError()
        {
            message = "Errore interno del server !";
            success = false;
        }
        /// <summary>
        /// Marks the result as failed with a not-implemented message; list and totalCount are left
        /// as they are.
        /// </summary>
        public void Default_NotImplemented()
        {
            message = "Funzione non implementata !";
            success = false;
        }
    }
}
