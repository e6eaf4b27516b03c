/*
 * Paging request for time zones that adds no filter of its own.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class TimezoneQueryModel : PaginationRequest
{
}
