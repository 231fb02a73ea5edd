/*
 * Carries an ad id, a password with its repeat and an IsNew flag.
 */
namespace quavelix.Data.Commands
{
    using Base;

    [Android.Runtime.Preserve(AllMembers = true)]
    public class RenewChangeAdPasswordCmd : CommandBase
    {
        public long Id { get; set; }
        public string Password { get; set; }
        public string Repassword { get; set; }
        public bool IsNew { get; set; }
    }
}
