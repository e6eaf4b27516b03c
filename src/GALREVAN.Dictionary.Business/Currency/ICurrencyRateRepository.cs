/*
 * Contract for exchange rates: paged listing filtered by CurrencyQueryModel, saving either one
 * rate or a batch, and deleting by the rate's Guid id.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Currency;

public interface ICurrencyRateRepository
{
    Task<Pagination<CurrencyRate>> GetAllAsync(CurrencyQueryModel queryModel);
    Task<CurrencyRate> SaveAsync(CurrencyRate currencyRate);
    Task<IEnumerable<CurrencyRate>> SaveAsync(IEnumerable<CurrencyRate> currencyRates);
    Task<CurrencyRate> DeleteAsync(Guid id);
}
