/*
 * Base for stored rows: EntityId, not Id, is their auto-incremented primary key.
 */
using Android.Runtime;
using SQLite;

namespace quavelix.Data.Tables
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class EntityBase : ISqlEntity
    {
        [PrimaryKey, AutoIncrement]
        public long EntityId { get; set; }
    }
}
