// Stand-in for the maker's GALREVAN.Framework: one page of a query and the count of all its rows.
namespace GALREVAN.Framework.Common;

public class Pagination<T>
{
    public List<T> Content { get; set; } = new();
    public int TotalRecords { get; set; }
}
