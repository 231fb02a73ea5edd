/*
 * Empty attribute; the models and tables below apply it with AllMembers set.
 */
namespace Android.Runtime
{
    public sealed class PreserveAttribute : System.Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
