/*
 * Paging request for provinces, filtering by name, CountryCode, MaTinhThanhPho and Cap.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class ProvinceQueryModel : PaginationRequest
{
    public string Name { get; set; }
    public string CountryCode { get; set; }
    public string MaTinhThanhPho { get; set; }
    public string Cap { get; set; }
}
