/*
 * Contract for ethnic groups, shaped like the customs branch one: filtered and active paged
 * listings, lookup by Guid, save, and bulk delete returning a bool.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Interfaces;

public interface IEthnicRepository
{
    Task<Pagination<Ethnic>> GetFilterAsync(EthnicQueryModel queryModel);
    Task<Pagination<Ethnic>> GetAllActiveAsync();
    Task<Ethnic> GetAsync(Guid id);
    Task<Ethnic> SaveAsync(Ethnic model);
    Task<bool> DeleteAsync(Guid[] deleteIds);
}
