/*
 * Holds the recipient, subject and body of one email message.
 */
namespace quavelix.Data.SharedModels
{
    public class EmailData
    {
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string Content { get; set; }
    }
}
