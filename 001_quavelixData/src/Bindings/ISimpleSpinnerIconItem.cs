/*
 * Contract for spinner rows pairing an identifier with an icon value.
 */
namespace quavelix.Data.Bindings
{
    public interface ISimpleSpinnerIconItem<T, TIcon>
    {
        T Id { get; }

        TIcon Value { get; }
    }
}
