/*
 * One labelled value with its display text, title, CSS class and selected state.
 */
using Android.Runtime;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class KeyValueVm
    {
        public string CssClass { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
        public string Title { get; set; }
    }
}
