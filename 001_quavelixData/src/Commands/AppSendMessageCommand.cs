/*
 * A command holding a visitor's name, email, phone and message text, a SendToMe flag, and an ad id
 * and a store id.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class AppSendMessageCommand : CommandBase
    {
        public string VisitorName { get; set; }

        public string VisitorEmail { get; set; }

        public string VisitorPhone { get; set; }

        public string MessageText { get; set; }

        public bool SendToMe { get; set; }

        public long AdId { get; set; }

        public long StoreId { get; set; }
    }
}
