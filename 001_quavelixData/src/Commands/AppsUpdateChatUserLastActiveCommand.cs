/*
 * A command with no properties of its own, whose result is a bool.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AppsUpdateChatUserLastActiveCommand : CommandBase<bool>
    {
    }
}
