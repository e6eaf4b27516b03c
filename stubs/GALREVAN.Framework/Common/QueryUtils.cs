// Stand-in for the maker's GALREVAN.Framework: turns "+Name,-Code" sort input into a Dynamic LINQ ordering.
namespace GALREVAN.Framework.Common;

public static class QueryUtils
{
    public static string FormatSortInput(this string sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
        {
            return string.Empty;
        }

        var fields = sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return string.Join(", ", fields.Select(x => x.StartsWith('-') ? $"{x[1..]} desc" : $"{x.TrimStart('+')} asc"));
    }
}
