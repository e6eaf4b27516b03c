/*
 * Paging request for customs branches; IsActive and ParentId are nullable filters.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class CustomsBranchQueryModel : PaginationRequest
{
    public string Code { get; set; }
    public bool? IsActive { get; set; }
    public Guid? ParentId { get; set; }
}
