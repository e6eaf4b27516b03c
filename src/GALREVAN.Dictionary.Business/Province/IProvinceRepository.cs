/*
 * Contract for provinces: GetAllAsync returns one page, while ListAllAsync takes the same query
 * model and returns a List. It also offers lookup by int id or MaTinhThanhPho, save, patch, and
 * delete by id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Province;

public interface IProvinceRepository
{
    Task<Pagination<Entities.Province>> GetAllAsync(ProvinceQueryModel queryModel);
    Task<List<Entities.Province>> ListAllAsync(ProvinceQueryModel queryModel);
    Task<Entities.Province> FindAsync(int id);
    Task<Entities.Province> FindAsync(string maTinhThanhPho);
    Task<Entities.Province> SaveAsync(Entities.Province province);
    Task<Entities.Province> PatchAsync(ProvinceRequestPatchUpdateModel province);
    Task<Entities.Province> DeleteAsync(int id);
}
