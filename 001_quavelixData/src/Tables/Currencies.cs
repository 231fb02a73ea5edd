/*
 * Stored currency row used as a spinner item: the read-only Id returns the Currency code, and Name
 * returns the Display text.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.Tables
{
    [Preserve(AllMembers = true)]
    public class Currencies : EntityBase, ISimpleSpinnerItem<string>
    {
        public string Currency { get; set; }
        public string Display { get; set; }
        public bool Default { get; set; }
        public string Id { get { return Currency; } }
        public string Name { get { return Display; } }
    }
}
