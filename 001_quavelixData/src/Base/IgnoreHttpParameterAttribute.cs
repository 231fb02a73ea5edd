using System;

namespace quavelix.Data.Base
{
    /// <summary>
    /// Marks a property that is never sent as a request parameter, such as a value that only came
    /// back in a response.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreHttpParameterAttribute : Attribute
    {
    }
}
