/*
 * Paging request for districts, also used as the base of WardQueryModel, with name, country,
 * province and Cap filters.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class DistrictQueryModel : PaginationRequest
{
    public string Name { get; set; }
    public string CountryCode { get; set; }
    public int? ProvinceId { get; set; }
    public string Cap { get; set; }
}
