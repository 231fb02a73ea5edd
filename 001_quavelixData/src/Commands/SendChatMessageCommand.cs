/*
 * Carries one chat message for a conversation: text, an image guid and a uid as strings, plus
 * conversation and advertiser ids.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class SendChatMessageCommand : CommandBase
    {
        public long ConversationId { get; set; }
        public string Text { get; set; }
        public string ImageGuid { get; set; }
        public string Uid { get; set; }
        public long AdvertiserId { get; set; }
    }
}
