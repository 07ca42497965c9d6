// Part of the MvvmCross stand-in (Cirrious.CrossCore): property names and paths read from lambda expressions.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore
{
    public static class MvxPropertyNameExtensions
    {
        /// <summary>The last member name of () => x.Prop or x => x.Prop.</summary>
        public static string GetPropertyNameFromExpression(LambdaExpression expression)
        {
            var member = StripConvert(expression.Body) as MemberExpression;
            if (member == null)
                throw new MvxException("Expression must be a property access: {0}", expression);
            return member.Member.Name;
        }

        /// <summary>
        /// The dotted member path below the lambda's parameter: x => x.A.B gives "A.B"; a member's list item at a
        /// constant index is written after its name: x => x.A[0] gives "A[0]".
        /// </summary>
        public static string GetPropertyPathFromExpression(LambdaExpression expression)
        {
            var names = new List<string>();
            var current = StripConvert(expression.Body);
            while (true)
            {
                var index = string.Empty;
                var indexer = current as MethodCallExpression;
                if (indexer != null && indexer.Method.Name == "get_Item" && indexer.Arguments.Count == 1 && indexer.Arguments[0] is ConstantExpression)
                {
                    index = "[" + ((ConstantExpression)indexer.Arguments[0]).Value + "]";
                    current = StripConvert(indexer.Object);
                }
                var member = current as MemberExpression;
                if (member == null)
                {
                    if (index.Length > 0)
                        current = null;
                    break;
                }
                names.Insert(0, member.Member.Name + index);
                current = StripConvert(member.Expression);
            }
            if (!(current is ParameterExpression))
                throw new MvxException("Expression must be a member path on its parameter: {0}", expression);
            return string.Join(".", names.ToArray());
        }

        private static Expression StripConvert(Expression expression)
        {
            while (expression != null && (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked))
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }
    }
}
