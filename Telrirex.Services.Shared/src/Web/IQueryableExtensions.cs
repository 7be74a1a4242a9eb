/*
 * Builds a Queryable.OrderBy or OrderByDescending call for a property named at runtime, so a sort
 * name given as a string can drive ordering on any IQueryable provider.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Telrirex.Services.Shared.Web
{
	public static class IQueryableExtensions
	{
		public static IQueryable<T> OrderBy<T>(this IQueryable<T> list, string propertyName, SortDirection sortDirection)
		{
			if (propertyName == null)
				throw new ArgumentNullException("propertyName");

			// Matches public instance properties ignoring case, so "name" finds Name.
			var prop = typeof(T).GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);

			if (prop == null)
				throw new MemberAccessException("propertyName");

			// Rejects properties whose getter is missing or not public.
			if (prop.GetMethod == null || !prop.GetMethod.IsPublic)
				throw new FieldAccessException("propertyName");

			var parameter = Expression.Parameter(typeof(T), "t");
			var sortExpression = Expression.Lambda(Expression.Property(parameter, propertyName), parameter);

			var resultExpression = list.Expression;
			// Any direction other than Ascending sorts descending. The generic arguments are the
			// element type and the property's type.
			resultExpression = Expression.Call(typeof(Queryable), sortDirection == SortDirection.Ascending ? "OrderBy" : "OrderByDescending",
				new[] { list.ElementType, prop.PropertyType },
				resultExpression, sortExpression);
			return list.Provider.CreateQuery<T>(resultExpression);
		}
	}
}
