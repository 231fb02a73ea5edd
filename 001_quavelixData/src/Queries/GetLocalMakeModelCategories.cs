/*
 * Parses the comma-separated MakeModelCategories setting into a list of longs. For example, "3,7"
 * gives [3, 7], and an empty or non-numeric entry makes long.Parse throw.
 */
using System.Collections.Generic;
using System.Linq;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Helpers;
using quavelix.Data.Services;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalMakeModelCategories
    {

        public List<long> Execute()
        {
            return new Repository<SystemSettings>().Find(r => r.Name == "MakeModelCategories").Value.Split(',').Select(long.Parse).ToList();
        }
    }
}
