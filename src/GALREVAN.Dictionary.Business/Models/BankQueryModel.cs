/*
 * Paging request for banks that adds a CountryCode filter.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class BankQueryModel : PaginationRequest
{
    public string CountryCode { get; set; }
}
