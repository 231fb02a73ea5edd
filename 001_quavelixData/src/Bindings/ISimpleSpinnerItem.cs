/*
 * Contract for spinner rows showing a name for an identifier.
 */
namespace quavelix.Data.Bindings
{
    public interface ISimpleSpinnerItem<T>
    {
        T Id { get; }

        string Name { get; }
    }
}
