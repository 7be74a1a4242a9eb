/*
 * Turns an in-memory sequence into one page plus the full count. It sorts first by the request's
 * first sort member or, in the second overload, by a natural-order key when no sort member is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex;

namespace Telrirex.Services.Shared.Web
{
	public static class IEnumerableExtensions
	{
		public static DataRequestResult<T> ToDataRequestResult<T>(this IEnumerable<T> list, DataRequest request)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (request == null)
				throw new ArgumentNullException("request");

			// Only the first sort member is applied; any further ones are ignored.
			var sortMember = request.SortMembers?.FirstOrDefault();
			var sortedList = sortMember != null ? list.AsQueryable().OrderBy(sortMember.Member, sortMember.SortDirection) : list;

			var skippedTakenList = sortedList.SkipAndTake(request);

			// Total counts the unpaged list, so the source is enumerated twice, once for the page
			// and once for the count.
			return new DataRequestResult<T> {Data = skippedTakenList.ToList(), Total = list.Count() };
		}

		public static DataRequestResult<TSource> ToDataRequestResult<TSource, TKey>(this IEnumerable<TSource> list,
			DataRequest request, Func<TSource, TKey> naturalKeySelector)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (request == null)
				throw new ArgumentNullException("request");
			if (naturalKeySelector == null)
				throw new ArgumentNullException("naturalKeySelector");

			// A sort member takes precedence over the natural key.
			if (request.SortMembers?.FirstOrDefault() != null)
				return list.ToDataRequestResult(request);

			return new DataRequestResult<TSource>
			{
				Data = list.OrderByNatural(naturalKeySelector).SkipAndTake(request).ToList(),
				Total = list.Count()
			};
		}

		private static IEnumerable<T> SkipAndTake<T>(this IEnumerable<T> list, DataRequest request)
		{
			// Skip 40 with Take 10 yields items 41 to 50; with neither set, the first 20 come
			// back.
			return list.Skip(request.Skip ?? 0).Take(request.Take ?? 20);
		}
	}
}
