/*
 * Lists every member of an enum type, each paired with its localized name, using the same Option_
 * key scheme as GetEnumStringQuery.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using quavelix.Data.Base;
using quavelix.Data.Res;
using quavelix.Data.SharedModels;
using quavelix.Data.Extensions;

namespace quavelix.Data.Queries
{
    public class GetEnumValuesQuery
    {
        public List<EnumNameModel<T>> Execute<T>() where T : struct
        {
            var typeName = typeof(T).GetTypeInfo().Name;
            var values = new List<EnumNameModel<T>>();

            // Enum.GetValues yields the members sorted by their underlying value.
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                values.Add(new EnumNameModel<T>
                {
                    Id = (T) value,
                    Name = ($"Option_{typeName}_{(T) value}").ToResource()??""
                });
            }

            return values;
        }
    }
}
