/*
 * Contract for genders: an active paged listing without filters, save, lookup by Guid, and bulk
 * delete returning a bool.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Interfaces;

public interface IGenderRepository
{
    Task<Pagination<Gender>> GetAllActiveAsync();
    Task<Gender> SaveAsync(Gender gender);
    Task<Gender> FindAsync(Guid id);
    Task<bool> DeleteAsync(Guid[] deleteIds);
}
