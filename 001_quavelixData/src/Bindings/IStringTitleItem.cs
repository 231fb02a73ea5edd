/*
 * Contract for items that carry a display text and a value.
 */
namespace quavelix.Data.Bindings
{
    public interface IStringTitleItem
    {
        string Text { get; set; }

        string Value { get; set; }
    }
}
