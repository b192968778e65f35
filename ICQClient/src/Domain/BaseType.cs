/*
 * Root domain type holding a long ID that subclasses can override.
 */
namespace ICQClient.Domain
{
    public class BaseType
    {
        public virtual long ID
        {
            get; set;
        }
    }
}
