/*
 * Translates Where and OrderBy lambdas into SQL text. Members of the lambda's parameter become
 * quoted column names through EntityInfo.Find, and any sub-expression that does not touch the
 * parameter is evaluated and added to the shared SqlParameters as @pN. A whole condition that does
 * not read the entity becomes a fixed true or false test. Anything outside the supported shapes
 * throws NotSupportedException while the query is being built, not when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// Turns a lambda over the entity into SQL: comparisons, &amp;&amp;, ||, !, HasValue, .Value,
    /// string.IsNullOrEmpty. Every value (constants, captured variables, anything not reading the
    /// entity) goes into a parameter. Comparing with null gives IS NULL / IS NOT NULL.
    /// </summary>
    internal class ExpressionToSql
    {
        private readonly SqlDialect _dialect;
        private readonly EntityInfo _entity;
        private readonly SqlParameters _parameters;

        public ExpressionToSql(SqlDialect dialect, EntityInfo entity, SqlParameters parameters)
        {
            _dialect = dialect;
            _entity = entity;
            _parameters = parameters;
        }

        /// <summary>
        /// A condition (Where).
        /// </summary>
        public string Predicate(LambdaExpression lambda)
        {
            return Condition(lambda.Body);
        }

        /// <summary>
        /// A column (OrderBy).
        /// </summary>
        public string Column(LambdaExpression lambda)
        {
            return Operand(lambda.Body);
        }

        private string Condition(Expression e)
        {
            e = StripConvert(e);
            // A condition that does not read the entity is decided now, e.g. a captured flag that
            // is true gives "1 = 1".
            if (!ReadsEntity(e))
                return Convert.ToBoolean(Evaluate(e)) ? "1 = 1" : "1 = 0";
            switch (e)
            {
                case BinaryExpression b when b.NodeType == ExpressionType.AndAlso:
                    return $"({Condition(b.Left)} AND {Condition(b.Right)})";
                case BinaryExpression b when b.NodeType == ExpressionType.OrElse:
                    return $"({Condition(b.Left)} OR {Condition(b.Right)})";
                // Every other binary node, including arithmetic, goes to Comparison, which throws
                // unless it is a comparison.
                case BinaryExpression b:
                    return Comparison(b);
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return $"(NOT {Condition(u.Operand)})";
                // This must stay above the plain bool-member case, because HasValue is itself a
                // bool member.
                case MemberExpression m when m.Member.Name == "HasValue" && Nullable.GetUnderlyingType(m.Expression.Type) != null:
                    return $"{Operand(m.Expression)} IS NOT NULL";
                case MethodCallExpression call when call.Method.DeclaringType == typeof(string) && call.Method.Name == nameof(string.IsNullOrEmpty):
                    string column = Operand(call.Arguments[0]);
                    // x.Name being null or empty becomes the column IS NULL OR the column equals
                    // an empty-string parameter.
                    return $"({column} IS NULL OR {column} = {_parameters.Add(string.Empty)})";
                case MemberExpression m when m.Type == typeof(bool):
                    // A bare bool property such as x.Active becomes the quoted column equal to a
                    // true parameter.
                    return $"{Operand(m)} = {_parameters.Add(true)}";
            }
            throw new NotSupportedException("Cannot translate to SQL: " + e);
        }

        private string Comparison(BinaryExpression b)
        {
            string op;
            switch (b.NodeType)
            {
                case ExpressionType.Equal: op = "="; break;
                case ExpressionType.NotEqual: op = "<>"; break;
                case ExpressionType.LessThan: op = "<"; break;
                case ExpressionType.LessThanOrEqual: op = "<="; break;
                case ExpressionType.GreaterThan: op = ">"; break;
                case ExpressionType.GreaterThanOrEqual: op = ">="; break;
                default: throw new NotSupportedException("Cannot translate to SQL: " + b);
            }
            Expression left = b.Left, right = b.Right;
            if (!ReadsEntity(left))
            {
                // value op column: mirror the operator so the column stands on the left
                (left, right) = (right, left);
                op = op == "<" ? ">" : op == ">" ? "<" : op == "<=" ? ">=" : op == ">=" ? "<=" : op;
            }
            // Only = and <> against a null value turn into IS NULL or IS NOT NULL; x.Name == null
            // gives the quoted Name column IS NULL.
            if (!ReadsEntity(right) && Evaluate(right) == null && (op == "=" || op == "<>"))
                return $"{Operand(left)} IS {(op == "=" ? "" : "NOT ")}NULL";
            // Both sides may read the entity, which compares two columns.
            return $"{Operand(left)} {op} {Operand(right)}";
        }

        private string Operand(Expression e)
        {
            e = StripConvert(e);
            if (!ReadsEntity(e))
                return _parameters.Add(Evaluate(e));
            if (e is MemberExpression m)
            {
                // Only direct properties of the lambda parameter are columns; a nested x.A.B
                // throws.
                if (m.Expression is ParameterExpression)
                    return _dialect.Quote(_entity.Find(m.Member).Name);
                // m.X.Value of a nullable column is the column itself
                if (m.Member.Name == "Value" && Nullable.GetUnderlyingType(m.Expression.Type) != null)
                    return Operand(m.Expression);
            }
            throw new NotSupportedException("Cannot translate to SQL: " + e);
        }

        private static Expression StripConvert(Expression e)
        {
            // Casts are dropped so that (int)x.State == 2 compares the column itself.
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            return e;
        }

        private static bool ReadsEntity(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        /// <summary>
        /// The value of an expression that does not read the entity, e.g. a captured variable.
        /// </summary>
        private static object Evaluate(Expression e)
        {
            switch (e)
            {
                case ConstantExpression c:
                    return c.Value;
                // A static field has no instance expression, so null is passed as the target.
                case MemberExpression m when m.Member is FieldInfo f && (m.Expression == null || m.Expression is ConstantExpression):
                    // a captured local: a field of the closure object
                    return f.GetValue(m.Expression == null ? null : ((ConstantExpression)m.Expression).Value);
            }
            // Any other shape is compiled to a delegate and invoked, interpreted where the runtime
            // supports it.
            return Expression.Lambda(Expression.Convert(e, typeof(object))).Compile(true).DynamicInvoke();
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }

    /// <summary>
    /// The parameters of one command, named @p0, @p1, ...
    /// </summary>
    internal class SqlParameters : List<KeyValuePair<string, object>>
    {
        public string Add(object value)
        {
            // Names come from the list's count, so parameters are numbered in the order they are
            // added and stay distinct in copies that are extended later.
            string name = "@p" + Count;
            if (value != null && value.GetType().IsEnum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            base.Add(new KeyValuePair<string, object>(name, value));
            return name;
        }
    }
}
