/*
 * Reads the RoomMatesCategoryId system setting and parses it as a long, throwing if the value is
 * non-numeric.
 */
using quavelix.Data.Base;
using quavelix.Data.Tables;

namespace quavelix.Data.Queries
{
    public class GetLocalRoomMateCategoryId
    {
        public long Execute()
        {
           return long.Parse(new Repository<SystemSettings>().Find(r => r.Name == "RoomMatesCategoryId" ).Value);
        }
    }
}
