/*
 * Paging request for system parameters, filtering by an id list and by nullable active and deleted
 * flags.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class SysParamCategoryQueryModel : PaginationRequest
{
    public List<Guid> ListId { get; set; }
    public bool? IsActive { get; set; }
    public bool? IsDeleted { get; set; }
}
