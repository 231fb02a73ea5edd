/*
 * Adds store fields to SignUpAccountCommand, among them ReEmail and RePassword; CategoryId is a
 * string here, unlike the nullable long in CreateAdCommand, and both images are held as strings.
 */
namespace quavelix.Data.Commands
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SignUpStoreCommand : SignUpAccountCommand
    {
        public string Slogan { get; set; }
        public string CategoryId { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string ImageLogo { get; set; }
        public string ImageDescription { get; set; }
        public string ReEmail { get; set; }
        public string RePassword { get; set; }
    }
}
