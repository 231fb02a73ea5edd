/*
 * Looks up the localized text for one enum value in the Strings resources.
 */
using System;
using System.Reflection;
using System.Text;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Res;

namespace quavelix.Data.Queries
{
    public class GetEnumStringQuery
    {
        private readonly Enum _val;

        public GetEnumStringQuery(Enum val)
        {
            _val = val;
        }
        

        public string Execute()
        {

            // The key is Option_, then the type name, an underscore and the member name, so
            // Color.Red gives "Option_Color_Red". A key that is not found returns null.
            var name = $"Option_{_val.GetType().GetTypeInfo().Name}_{_val}";
            return Strings.ResourceManager.GetString(name);
        }

    }
}
