// Stand-in for the maker's GALREVAN.Framework: orders a query by a formatted sort (see QueryUtils).
using System.Linq.Dynamic.Core;

namespace GALREVAN.Framework.Common.Extensions;

public static class QueryableExtensions
{
    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, string sort)
    {
        return string.IsNullOrWhiteSpace(sort) ? query : query.OrderBy(sort);
    }
}
