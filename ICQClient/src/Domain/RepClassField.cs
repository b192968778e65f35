/*
 * A data-only class extending BaseType. It adds feature and field identifiers, description text,
 * severity and record id, and a group of long counters: ERRORSCOUNT plus six ERROR_ counters. All
 * of them are virtual auto-properties with no logic.
 */
using System.Linq.Expressions;
namespace ICQClient.Domain
{
	// RepClassField
	public class RepClassField : BaseType
	{
		public virtual long   FEATUREID { get; set; }
		public virtual string FEATURENAME { get; set; }
		public virtual string DESCRIPTION { get; set; }
		
		public virtual string COMPETENZA { get; set; }
		public virtual long   SEVERITY { get; set; }
		public virtual long   RECORDID { get; set; }
		public virtual string FIELDNAME { get; set; }

		public virtual long   ERRORSCOUNT { get; set; }
		public virtual long   ERROR_GENERIC { get; set; }
		public virtual long   ERROR_ERR_VALPRED { get; set; }
		public virtual long   ERROR_ERR_DOM { get; set; }
		public virtual long   ERROR_NO_FIELD { get; set; }
		public virtual long   ERROR_RR_POSIZIONE { get; set; }
		public virtual long   ERROR_NULL_VALDOM { get; set; }
	}
}
