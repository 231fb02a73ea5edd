/*
 * Stored name and value pair for one system setting.
 */
using Android.Runtime;

namespace quavelix.Data.Tables
{
    [Preserve(AllMembers = true)]
    public class SystemSettings : EntityBase
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
