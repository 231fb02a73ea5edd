/*
 * Dropdown entry that also serves as a string spinner item and a titled item. Id reads and writes
 * Value, and Name reads and writes Text, so setting either name of a pair changes both.
 */
using Android.Runtime;
using quavelix.Data.Bindings;

namespace quavelix.Data.SharedModels
{
    [Preserve(AllMembers = true)]
    public class DropDownExSelectListItem : IStringTitleItem, ISimpleSpinnerItem<string>
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string CssClass { get; set; }
        public bool Selected { get; set; }
        public string SeoValue { get; set; }
        public long ParentId { get; set; }
        public string Id { get { return Value; } set { Value = value; } }
        public string Name { get { return Text; } set { Text = value; } }
    }
}
