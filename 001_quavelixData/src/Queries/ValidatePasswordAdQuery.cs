/*
 * A query answered with a bool, carrying an Id, a Password and a RememberMe flag.
 */
using quavelix.Data.Base;
using Android.Runtime;

namespace quavelix.Data.Queries
{
    [Preserve(AllMembers = true)]
    public class ValidatePasswordAdQuery : QueryBase<bool>
    {
        public long Id { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
