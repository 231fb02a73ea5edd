using System.Collections.Generic;
using quavelix.Data.Res;

namespace quavelix.Data.Services.VipStrings
{
    public static class VipStringsSettings
    {
        /// <summary>
        /// The VIP benefit lines in the current UI language, in display order.
        /// </summary>
        public static List<string> GetVipInformation()
        {
            return new List<string>
            {
                Strings.VIPDesctiptionTextItem1,
                Strings.VIPDesctiptionTextItem2,
                Strings.VIPDesctiptionTextItem3,
                Strings.VIPDesctiptionTextItem4
            };
        }
    }
}
