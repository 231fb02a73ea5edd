/*
 * Pairs an enum value with an icon of any type TIcon for spinners that show icons.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class EnumValueModel<T, TIcon> : ISimpleSpinnerIconItem<T, TIcon> where T : struct
    {
        public T Id { get; set; }
        public TIcon Value { get; set; }
    }
}
