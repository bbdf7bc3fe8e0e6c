// Stand-in for the CMS host (v7 era): the PetaPoco-style SQL builder and column annotations the parts use.
// Not the host itself; only the members the parts call, doing the plain work.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Umbraco.Core.Persistence
{
    /// <summary>Appends clauses; values go in as @n parameters.</summary>
    public class Sql
    {
        private readonly StringBuilder _sql = new StringBuilder();
        private readonly List<object> _args = new List<object>();

        public Sql() { }

        public string SQL { get { return _sql.ToString().Trim(); } }
        public object[] Arguments { get { return _args.ToArray(); } }

        public Sql Select(params object[] columns)
        {
            _sql.Append("SELECT ").Append(string.Join(", ", columns)).Append(' ');
            return this;
        }

        /// <summary>FROM the table named by the [TableName] of T.</summary>
        public Sql From<T>()
        {
            var attr = typeof(T).GetCustomAttribute<TableNameAttribute>();
            _sql.Append("FROM [").Append(attr != null ? attr.Value : typeof(T).Name).Append("] ");
            return this;
        }

        /// <summary>WHERE from member == value comparisons joined by &amp;&amp;.</summary>
        public Sql Where<T>(Expression<Func<T, bool>> predicate)
        {
            _sql.Append(_sql.ToString().Contains(" WHERE ") ? "AND " : "WHERE ").Append(Translate(predicate.Body)).Append(' ');
            return this;
        }

        private string Translate(Expression e)
        {
            var b = e as BinaryExpression;
            if (b != null && b.NodeType == ExpressionType.AndAlso) return "(" + Translate(b.Left) + " AND " + Translate(b.Right) + ")";
            if (b != null && b.NodeType == ExpressionType.Equal)
            {
                var member = (Unwrap(b.Left) as MemberExpression) ?? (MemberExpression)Unwrap(b.Right);
                var other = member == Unwrap(b.Left) ? b.Right : b.Left;
                var value = Expression.Lambda(other).Compile().DynamicInvoke();
                var column = member.Member.GetCustomAttribute<ColumnAttribute>()?.Name ?? member.Member.Name;
                _args.Add(value);
                return "([" + column + "] = @" + (_args.Count - 1) + ")";
            }
            // Anything other than member == value comparisons joined by && throws
            // NotSupportedException in this stub, while the host's Where<T> also translates other
            // comparisons such as != and < as well as string method calls.
            throw new NotSupportedException("Only member == value comparisons joined by && are translated: " + e);
        }

        private static Expression Unwrap(Expression e)
        {
            return e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand : e;
        }
    }
}

namespace Umbraco.Core.Persistence.DatabaseAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LengthAttribute : Attribute
    {
        public LengthAttribute(int length) { Length = length; }
        public int Length { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyColumnAttribute : Attribute
    {
        public bool AutoIncrement { get; set; }
        public string Name { get; set; }
        public string OnColumns { get; set; }
    }

    public enum NullSettings { Null, NotNull }

    [AttributeUsage(AttributeTargets.Property)]
    public class NullSettingAttribute : Attribute
    {
        public NullSettings NullSetting { get; set; }
    }
}
