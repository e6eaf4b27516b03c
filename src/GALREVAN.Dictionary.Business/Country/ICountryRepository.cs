/*
 * Contract for countries addressed by country code: paged listing, lookup, full save, partial
 * update through CountryRequestPatchUpdateModel, and delete, none of which take an actor id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Country;

public interface ICountryRepository
{
    Task<Pagination<Entities.Country>> GetAllAsync(CountryQueryModel queryModel);
    Task<Entities.Country> FindAsync(string countryCode);
    Task<Entities.Country> SaveAsync(Entities.Country country);
    Task<Entities.Country> PatchAsync(CountryRequestPatchUpdateModel country);
    Task<Entities.Country> DeleteAsync(string countryCode);
}
