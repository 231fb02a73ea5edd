/*
 * Converts a list of .NET strings into an array of Java String objects in the same order, for Java
 * APIs that take Object arrays.
 */
using System.Collections.Generic;
using Java.Lang;

namespace quavelix.Droid.Extensions
{
    public static class JavaExtensions
    {
        public static Object[] ToJavaLangObjects(this List<string> items)
        {
            var result = new Object[items.Count];

            for (var i = 0; i < items.Count; i++)
            {
                result[i] = new String(items[i]);
            }

            return result;
        }
    }
}
