/*
 * A command carrying the id of the chat user to block.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BlockChatUserCommand : CommandBase
    {
        public long BlockUserId { get; set; }
    }
}
