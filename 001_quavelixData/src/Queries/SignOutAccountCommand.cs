/*
 * A CommandBase with no members of its own, so its type alone is the request.
 */
using quavelix.Data.Base;
using Android.Runtime;

namespace quavelix.Data.Queries
{
    [Preserve(AllMembers = true)]
    public class SignOutAccountCommand : CommandBase
    {
    }
}
