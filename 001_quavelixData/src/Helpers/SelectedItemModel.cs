/*
 * Wraps any model with an IsSelected flag that is false until set.
 */
namespace quavelix.Data.Helpers
{
    public class SelectedItemModel<T>
    {
        public T Model { get; set; }

        public bool IsSelected { get; set; } = false;
    }
}
