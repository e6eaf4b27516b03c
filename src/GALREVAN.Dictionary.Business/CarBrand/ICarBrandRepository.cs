/*
 * Contract for car brands: paged listing, lookup by code or by Guid id, and save and delete that
 * take an actor id, with delete going by id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.CarBrand;

public interface ICarBrandRepository
{
    Task<Pagination<Entities.CarBrand>> GetAllAsync(CarBrandQueryModel q);
    Task<Entities.CarBrand> FindAsync(string code);
    Task<Entities.CarBrand> FindAsync(Guid id);
    Task<Entities.CarBrand> SaveAsync(Entities.CarBrand carBrand, Guid actorId);
    Task<Entities.CarBrand> DeleteAsync(Guid id, Guid actorId);
}
