/*
 * Contract for currencies addressed by their string code: paged listing, lookup, save and delete,
 * none taking an actor id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Currency;

public interface ICurrencyRepository
{
    Task<Pagination<Entities.Currency>> GetAllAsync(CurrencyQueryModel queryModel);
    Task<Entities.Currency> FindAsync(string code);
    Task<Entities.Currency> SaveAsync(Entities.Currency currency);
    Task<Entities.Currency> DeleteAsync(string code);
}
