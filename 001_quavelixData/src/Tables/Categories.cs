/*
 * Stored category row used as a multi-level spinner item: GetId, GetParentId and GetTitle return
 * Id, Parent and Title.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.Tables
{
    [Preserve(AllMembers = true)]
    public class Categories : EntityBase, IMultiLevelSpinnerItem
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public long? Parent { get; set; }
        public int NodeLevel { get; set; }
        public bool IsLast { get; set; }
        public string AllTitle { get; set; }

        public long GetId()
        {
            return Id;
        }

        public long? GetParentId()
        {
            return Parent;
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Explicit interface implementation: callers going through IMultiLevelSpinnerItem get the
        /// stored IsLast property's value, while IsLast on the class itself is that bool property.
        /// </summary>
        bool IMultiLevelSpinnerItem.IsLast()
        {
            return IsLast;
        }
    }
}
