/*
 * Asks for several system settings at once, by Names, as a name-to-value dictionary. NoCache
 * defaults to false.
 */
using quavelix.Data.Base;
using System.Collections.Generic;

namespace quavelix.Data.Queries
{
    public class GetSystemSettingsDictionaryQuery : QueryBase<Dictionary<string, string>>
    {
        public string[] Names { get; set; }

        public bool NoCache { get; set; } = false;
    }
}
