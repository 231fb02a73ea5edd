/*
 * Fluent helpers that run a delegate on a value, or on each item of a sequence, and hand the input
 * back for chaining. A filter picks out failed model-state entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quavelix.Data.Base;

namespace quavelix.Data.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns default(TOutput) instead of throwing when source is null.
        /// </summary>
        public static TOutput With<TSource, TOutput>(this TSource source, Func<TSource, TOutput> evaluator) where TSource : class
        {
            if (source != null)
                return evaluator(source);

            return default(TOutput);
        }

        /// <summary>
        /// Runs eagerly and returns the same sequence, so a lazy source is enumerated again by
        /// whoever consumes the result.
        /// </summary>
        public static IEnumerable<T> DoEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
            return items;
        }

        public static T Do<T>(this T obj, Action<T> action)
        {
            if (obj != null)
            {
                action(obj);
            }
            return obj;
        }

        /// <summary>
        /// Passes a zero-based index with each item, e.g. 0, 1, 2 for three items.
        /// </summary>
        public static IEnumerable<T> DoEach<T>(this IEnumerable<T> items, Action<int, T> action)
        {
            int i = 0;
            foreach (var item in items)
            {
                action(i, item);
                i++;
            }
            return items;
        }

        /// <summary>
        /// Null when modelStates is null, else the entries with this name that are not valid,
        /// possibly none.
        /// </summary>
        public static HttpMessageBase.ModelState[] GetValidations(this IEnumerable<HttpMessageBase.ModelState> modelStates, string name)
        {
            return modelStates?.Where(r => r.Name == name && !r.IsValid).ToArray();
        }
    }
}
