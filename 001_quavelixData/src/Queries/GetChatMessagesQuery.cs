/*
 * Declares a query that returns chat messages grouped into blocks. Each block has a name, a style
 * class and its own list of messages.
 */
using System.Collections.Generic;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Services;

namespace quavelix.Data.Queries
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public class GetChatMessagesQuery : QueryBase<List<GetChatMessagesQuery.Response>>
    {
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public class Response
        {
            public bool IsHistory { get; set; }
            public string MessageBlockClass { get; set; }
            public string MessageBlockName { get; set; }
            /// <summary>
            /// Each block holds several MessageItem rows; IsHistory exists both on the block and on
            /// each item.
            /// </summary>
            public List<MessageItem> Messages { get; set; }

            [Android.Runtime.PreserveAttribute(AllMembers = true)]
            public class MessageItem 
            {
                public string From { get; set; }
                public string ImgDate { get; set; }
                public string ImgTitle { get; set; }
                public bool IsHistory { get; set; }
                public bool IsReaded { get; set; }
                public bool IsYour { get; set; }
                public bool HasImage { get; set; }
                public string ImageGuid { get; set; }
                public bool HasText { get; set; }
                /// <summary>
                /// MessageId is a string, and Uid is a separate string identifier on the same item.
                /// </summary>
                public string MessageId { get; set; }
                public string SendDate { get; set; }
                /// <summary>
                /// The send time is carried twice: SendDate and SendTime hold preformatted text,
                /// and SendDateValue holds the DateTime.
                /// </summary>
                public System.DateTime SendDateValue { get; set; }
                public string SendTime { get; set; }
                public string Text { get; set; }
                public string Uid { get; set; }

                public bool StillSending { get; set; }

            }
        }

        /// <summary>
        /// The ids are passed as one string rather than as a collection.
        /// </summary>
        public string MessageIds { get; set; }


        
    }
}
