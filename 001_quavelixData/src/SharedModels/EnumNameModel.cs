/*
 * Pairs an enum value, restricted to value types, with a display name for spinners.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class EnumNameModel<T> : ISimpleSpinnerItem<T> where T: struct
    {
        public T Id { get; set; }
        public string Name { get; set; }
    }
}
