/*
 * Carries the editable advertiser profile: contact fields, a second copy of the email in ReEmail,
 * an opt-in flag, and a location part of the same ChangeAdLocationCommand type that
 * CreateAdCommand uses, which stays null until assigned.
 */
namespace quavelix.Data.Commands
{
    using Base;
    using Queries;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class EditAdvertiserCommand : CommandBase
    {
        public string Name { get; set; }
        public string Telephone { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public string ReEmail { get; set; }
        public string Viber { get; set; }
        public string Skype { get; set; }
        public string WhatsApp { get; set; }
        public bool YesIWantInformationAndOffer { get; set; }
        public ChangeAdLocationCommand ChangeAdLocationCmd { get; set; }
    }
}
