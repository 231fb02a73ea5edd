/*
 * Declares a parameterless query whose result is a single string.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;


namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetDefaultCurrency : QueryBase<string>
    {
    }
}
