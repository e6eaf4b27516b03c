// Stand-in for the maker's GALREVAN.Framework: the search, sort and paging fields every query model shares.
namespace GALREVAN.Framework.Business;

public class PaginationRequest
{
    public string FullTextSearch { get; set; }
    public List<string> ListTextSearch { get; set; }
    public string Sort { get; set; }
    public int? CurrentPage { get; set; } = 1;
    public int? PageSize { get; set; } = 20;
}
