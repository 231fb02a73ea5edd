/*
 * Gives table entities one shared, settable long identifier named EntityId.
 */
namespace quavelix.Data.Tables
{
    public interface ISqlEntity
    {
        long EntityId { get; set; }
    }
}
