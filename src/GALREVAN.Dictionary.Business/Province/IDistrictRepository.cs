/*
 * Contract for districts with int ids: paged listing, lookup by id or by the MaQuanHuyen string,
 * full save, partial patch, and delete by id.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Province;

public interface IDistrictRepository
{
    Task<Pagination<District>> GetAllAsync(DistrictQueryModel queryModel);
    Task<District> FindAsync(int id);
    Task<District> FindAsync(string maQuanHuyen);
    Task<District> SaveAsync(District district);
    Task<District> PatchAsync(DistrictRequestPatchUpdateModel district);
    Task<District> DeleteAsync(int id);
}
