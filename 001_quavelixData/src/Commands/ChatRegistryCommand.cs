/*
 * A command carrying a single string queue id.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ChatRegistryCommand : CommandBase
    {
        public string QueueId { get; set; }
    }
}
