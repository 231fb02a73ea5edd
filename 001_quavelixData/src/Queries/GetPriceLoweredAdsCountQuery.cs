/*
 * Declares a parameterless query whose result is an int count.
 */
using System.Net.Http;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetPriceLoweredAdsCountQuery : QueryBase<int>
    {
    }
}
