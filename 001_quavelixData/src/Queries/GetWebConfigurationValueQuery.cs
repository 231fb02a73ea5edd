/*
 * A query for one web configuration value, chosen by Name, returned as text.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Queries
{
    public class GetWebConfigurationValueQuery : QueryBase<string>
    {
        public string Name { get; set; }
    }
}
