/*
 * Reads the car make category id from the local CarMakeCategoryId system setting.
 */
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalCarMakeCategoryId
    {
        public long Execute()
        {
                var setting = new Repository<SystemSettings>().Find(r => r.Name == "CarMakeCategoryId");
                // A missing row or a blank value yields 0; a non-numeric value makes long.Parse
                // throw.
                if (!string.IsNullOrWhiteSpace(setting?.Value))
                    return long.Parse(setting?.Value);
                else
                    return 0;
        }

    }
}
