using quavelix.Data.Base;

namespace quavelix.Data.Queries
{
    /// <summary>
    /// This query returns the bank's add-card page as HTML, for providers that take the card on
    /// their own page.
    /// </summary>
    public class GetAddCardFormQuery : QueryBase<string>
    {
    }
}
