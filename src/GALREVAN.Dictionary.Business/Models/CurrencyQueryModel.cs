/*
 * Paging request for both currencies and currency rates, filtered by BaseCode.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class CurrencyQueryModel : PaginationRequest
{
    public string BaseCode { get; set; }
}
