using System;
using System.Linq.Expressions;
using System.Reflection;

namespace RENNOTIX.Tools.G2Utility
{
	public static class ExpressionUtil
	{
		/// <summary>
		/// The property read by an expression such as <c>() => settings.Name</c>, and the object it is
		/// read from (null for a static property).
		/// </summary>
		public static PropertyInfo Property<T>(this Expression<Func<T>> propertyExpression, out object target)
		{
			var member = (MemberExpression)propertyExpression.Body;
			target = member.Expression != null ? Expression.Lambda(member.Expression).Compile().DynamicInvoke() : null;
			return (PropertyInfo)member.Member;
		}
	}
}
