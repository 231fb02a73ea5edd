/*
 * Stored car make or model row used as a multi-level spinner item. GetId, GetParentId and GetTitle
 * return Id, ParentId and Name, and IsLast always returns false, so no entry reports itself as the
 * last level.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.Tables
{
    [Preserve(AllMembers = true)]
    public class CarMakes : EntityBase, IMultiLevelSpinnerItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long? ParentId { get; set; }
        public long? CategoryId { get; set; }
        public int Sequence { get; set; }

        public long GetId()
        {
            return Id;
        }

        public long? GetParentId()
        {
            return ParentId;
        }

        public string GetTitle()
        {
            return Name;
        }

        public bool IsLast()
        {
            return false;
        }
    }
}
