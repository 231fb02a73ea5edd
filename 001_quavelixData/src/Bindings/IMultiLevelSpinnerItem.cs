namespace quavelix.Data.Bindings
{
    /// <summary>
    /// A row of a tree (categories, locations, car makes) shown level by level.
    /// </summary>
    public interface IMultiLevelSpinnerItem
    {
        long GetId();

        long? GetParentId();

        string GetTitle();

        /// <summary>
        /// True when the row has no children.
        /// </summary>
        bool IsLast();
    }
}
