/*
 * Stored location row with optional coordinates, zoom text and order, used as a multi-level
 * spinner item. GetId, GetParentId and GetTitle return Id, ParentId and Name. IsLast is
 * implemented explicitly, so the interface method returns the stored IsLast property.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.Tables
{
    [Preserve(AllMembers = true)]
    public class Locations : EntityBase,IMultiLevelSpinnerItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long? ParentId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool IsLast { get; set; }
        public string Zoom { get; set; }
        public int? Sequence { get; set; }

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

        bool IMultiLevelSpinnerItem.IsLast()
        {
            return IsLast;
        }
    }
}
