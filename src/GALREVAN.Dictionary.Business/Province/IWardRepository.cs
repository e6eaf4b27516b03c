/*
 * Contract for wards, matching the district one: paged listing, lookup by int id or MaPhuongXa,
 * save, patch through WardRequestPatchUpdateModel, and delete by id.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Province;

public interface IWardRepository
{
    Task<Pagination<Ward>> GetAllAsync(WardQueryModel queryModel);
    Task<Ward> FindAsync(int id);
    Task<Ward> FindAsync(string maPhuongXa);
    Task<Ward> SaveAsync(Ward ward);
    Task<Ward> PatchAsync(WardRequestPatchUpdateModel ward);
    Task<Ward> DeleteAsync(int id);
}
