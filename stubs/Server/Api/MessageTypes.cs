// Stand-in of the marketplace web server: finds the query or command class a URL names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using quavelix.Data.Base;

namespace quavelix.Server.Api
{
    /// <summary>
    /// The quavelix.Data queries and commands (concrete QueryBase&lt;T&gt; and CommandBase&lt;T&gt;
    /// subclasses with a parameterless constructor) by the name the client sends them under,
    /// HttpMessageBase.GetMessageName ("Outer.Inner" for nested types).
    /// </summary>
    public static class MessageTypes
    {
        private static readonly Lazy<Dictionary<string, Type>> ByName = new Lazy<Dictionary<string, Type>>(Build);

        public static IReadOnlyDictionary<string, Type> All => ByName.Value;

        /// <summary>
        /// The type sent under the name (case ignored), or null.
        /// </summary>
        public static Type Find(string name) =>
            name != null && ByName.Value.TryGetValue(name, out var type) ? type : null;

        /// <summary>
        /// The T of QueryBase&lt;T&gt; or CommandBase&lt;T&gt;, or null when the type is neither.
        /// </summary>
        public static Type ResultType(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (!t.IsGenericType) continue;
                var definition = t.GetGenericTypeDefinition();
                if (definition == typeof(QueryBase<>) || definition == typeof(CommandBase<>))
                    return t.GetGenericArguments()[0];
            }
            return null;
        }

        public static bool IsCommand(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(CommandBase<>))
                    return true;
            return false;
        }

        private static Dictionary<string, Type> Build()
        {
            Type[] types;
            try
            {
                types = typeof(HttpMessageBase).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var byName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                                                  && t.GetConstructor(Type.EmptyTypes) != null
                                                  && ResultType(t) != null)
                         .OrderBy(t => t.FullName, StringComparer.Ordinal))
            {
                // Two classes under one name would be ambiguous on the wire; the first (by full
                // name) is kept.
                byName.TryAdd(HttpMessageBase.GetMessageName(type), type);
            }
            return byName;
        }
    }
}
