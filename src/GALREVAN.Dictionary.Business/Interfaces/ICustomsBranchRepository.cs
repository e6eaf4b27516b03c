/*
 * Contract for customs branches: filtered paged listing, a parameterless active listing, lookup by
 * Guid, save, and bulk delete by an id array that returns a bool.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Interfaces;

public interface ICustomsBranchRepository
{
    Task<Pagination<CustomsBranch>> GetFilterAsync(CustomsBranchQueryModel queryModel);
    Task<Pagination<CustomsBranch>> GetAllActiveAsync();
    Task<CustomsBranch> GetByIdAsync(Guid id);
    Task<CustomsBranch> SaveAsync(CustomsBranch model);
    Task<bool> DeleteAsync(Guid[] deleteIds);
}
