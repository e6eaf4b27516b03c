// Stand-in for the maker's GALREVAN.Framework: reads one page of an EF Core query.
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions;

public static class PagingExtensions
{
    // sort is a formatted ordering ("Name asc, Code desc") or empty to keep the query's own order.
    public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string sort)
    {
        query = query.ApplySorting(sort);
        return new Pagination<T>
        {
            TotalRecords = await query.CountAsync(),
            Content = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync()
        };
    }

    // sort is raw "+Name,-Code" input, formatted here.
    public static Task<Pagination<T>> GetPagedOrderAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string sort)
    {
        return query.GetPagedAsync(currentPage, pageSize, sort.FormatSortInput());
    }
}
