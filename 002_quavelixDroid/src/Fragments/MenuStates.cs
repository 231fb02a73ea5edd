/*
 * Holds five independent on/off flags: block or unblock a conversation, block or unblock a user,
 * and delete.
 */
namespace quavelix.Droid.Fragments
{
    public class MenuStates
    {
        public bool BlockConversation { get; set; }
        public bool UnBlockConversation { get; set; }
        public bool BlockUser { get; set; }
        public bool UnBlockUser { get; set; }
        public bool Delete { get; set; }
    }
}
