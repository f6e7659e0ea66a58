using System.Linq.Expressions;
using System.Reflection;

namespace TelteRo.Lambdas
{
    public static class LambdaExtractor
    {
        /// <summary>
        /// The property, field or method that the lambda's body selects, or null when it selects
        /// none.
        /// </summary>
        public static MemberInfo ExtractTypeMemberInfo(this LambdaExpression lambda)
        {
            var body = lambda?.Body;

            if (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            switch (body)
            {
                case MemberExpression member:
                    return member.Member;
                case MethodCallExpression call:
                    return call.Method;
                default:
                    return null;
            }
        }
    }
}
