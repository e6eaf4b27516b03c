/*
 * Contract for system parameters scoped by application id: paged listing of SysParamCategoryModel,
 * and lookup by id alone, by application and id, or by application and key. It also offers save,
 * delete and bulk delete that take an actor id, and a key-availability check whose category id may
 * be null.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.SystemParameters.Business;

public interface ISysParamCategoryRepository
{
    Task<Pagination<SysParamCategoryModel>> GetAllAsync(Guid applicationId, SysParamCategoryQueryModel queryModel);
    Task<SysParamCategory> FindAsync(Guid id);
    Task<SysParamCategory> FindAsync(Guid applicationId, Guid id);
    Task<SysParamCategory> FindAsync(Guid applicationId, string key);
    Task<SysParamCategory> SaveAsync(Guid applicationId, SysParamCategory category, Guid actorId);
    Task<SysParamCategory> DeleteAsync(Guid applicationId, Guid id, Guid actorId);
    Task<IEnumerable<SysParamCategory>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, Guid actorId);
    Task<bool> IsKeyAvailable(Guid applicationId, string key, Guid? catId);
}
