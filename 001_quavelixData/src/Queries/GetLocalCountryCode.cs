/*
 * Returns the stored country code setting, or null when no setting row matches the name in
 * GetSystemSettingQuery.CountryCode.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalCountryCode
    {
        public string Execute()
        {
            return new Repository<SystemSettings>().Find(r => r.Name == GetSystemSettingQuery.CountryCode)?.Value;
        }
    }
}
