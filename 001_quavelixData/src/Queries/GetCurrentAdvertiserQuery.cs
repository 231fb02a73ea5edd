/*
 * Declares a parameterless query whose result is a single long value.
 */
using System.Security.Cryptography;
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetCurrentAdvertiserQuery : QueryBase<long>
    {
    }
}
