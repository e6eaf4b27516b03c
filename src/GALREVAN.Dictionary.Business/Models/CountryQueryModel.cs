/*
 * Paging request for countries that adds CountryCode and ISOCode filters.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class CountryQueryModel : PaginationRequest
{
    public string CountryCode { get; set; }
    public string ISOCode { get; set; }
}
