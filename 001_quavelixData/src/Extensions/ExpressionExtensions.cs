using System.Collections.Generic;
using System.Linq.Expressions;

namespace quavelix.Data.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The member path of a lambda's body, as the server names model-state entries: r =&gt;
        /// r.ChangeAdContactInfoCmd.Name gives "ChangeAdContactInfoCmd.Name". Anything that is not a
        /// member chain on the parameter gives "", a boxing Convert of a value-type member
        /// included, so callers fall back on their own reading.
        /// </summary>
        public static string GetExpressionText(this LambdaExpression expression)
        {
            var body = expression.Body;
            var names = new Stack<string>();
            while (body is MemberExpression member)
            {
                names.Push(member.Member.Name);
                body = member.Expression;
            }

            return body is ParameterExpression ? string.Join(".", names) : string.Empty;
        }
    }
}
