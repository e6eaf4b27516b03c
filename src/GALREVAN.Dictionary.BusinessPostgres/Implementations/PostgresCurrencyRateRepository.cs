/*
 * Stores and queries exchange rates between a base and an exchange currency code through the
 * Postgres context. Listing builds one query from optional filters, applies either a fixed order
 * or a sort string, and hands it to the paged reader. Saving is an upsert: each incoming rate is
 * matched first by Id, then by base code, exchange code and date. Every change in a call is
 * written by a single SaveChanges at the end.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Currency;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresCurrencyRateRepository : ICurrencyRateRepository
    {
        private const string CachePrefix = "currency-";

        private readonly DictionaryPostgresDbContext _dataContext;

        private readonly ICacheService _cacheService;

        public PostgresCurrencyRateRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Loads the tracked row by Id and removes it. Returns null without touching the database
        /// when no row matches; otherwise returns the deleted entity.
        /// </summary>
        public async Task<CurrencyRate> DeleteAsync(Guid id)
        {
            var rate = await _dataContext.CurrencyRates.FirstOrDefaultAsync(x => x.Id == id);
            if (rate == null) return null;
            _dataContext.CurrencyRates.Remove(rate);
            await _dataContext.SaveChangesAsync();
            return rate;
        }

        public async Task<Pagination<CurrencyRate>> GetAllAsync(CurrencyQueryModel queryModel)
        {
            // Defaults are written back into the caller's query model, so a model with no paging
            // values comes back set to page 1 with size 20.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var data = _dataContext.CurrencyRates.AsQueryable();

            if (queryModel.BaseCode != null && !string.IsNullOrEmpty(queryModel.BaseCode))
            {
                data = data.Where(x => x.BaseCode.ToLower().Equals(queryModel.BaseCode.ToLower()));
            }

            // Unlike the base code filter, the free text here must equal the whole exchange code,
            // ignoring case; it is not a substring search.
            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                data = data.Where(x => x.ExchangeCode.ToLower().Equals(queryModel.FullTextSearch.ToLower()));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each list term adds an OR branch, so a rate passes when its exchange code equals
                // any term, for example "EUR" or "USD".
                var predicate = PredicateBuilder.New<CurrencyRate>();

                foreach (var ts in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.ExchangeCode.ToLower().Equals(ts.ToLower()));
                }

                data = data.Where(predicate);
            }

            string sorting = string.Empty;

            // With no sort, or the "-LastModifiedOnDate" default, the query is ordered by base
            // code, exchange code and date, and an empty sort string is passed on. Any other value
            // is converted by FormatSortInput instead.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                data = data.OrderBy(x => x.BaseCode).ThenBy(x => x.ExchangeCode).ThenBy(x => x.Date);
            }
            else
            {
                sorting = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await data.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sorting);
        }

        /// <summary>
        /// Wraps the rate in a one-item batch and returns the single saved or merged entity.
        /// </summary>
        public async Task<CurrencyRate> SaveAsync(CurrencyRate currencyRate)
        {
            return (await SaveAsync(new List<CurrencyRate>
            {
                currencyRate
            })).FirstOrDefault();
        }

        public async Task<IEnumerable<CurrencyRate>> SaveAsync(IEnumerable<CurrencyRate> currencyRates)
        {
            var updated = new List<CurrencyRate>();

            foreach (var rate in currencyRates)
            {
                // A rate without an Id gets a fresh Guid, so the Id lookup below normally finds
                // nothing for it and the natural-key lookup decides.
                if (rate.Id.Equals(Guid.Empty))
                {
                    rate.Id = Guid.NewGuid();
                }

                var found = await _dataContext.CurrencyRates.AsNoTracking().FirstOrDefaultAsync(x => x.Id.Equals(rate.Id));

                // The natural-key match is tried only when the caller supplied a date. Rates
                // without one are inserted, because the date is defaulted only after this lookup.
                if (found is null && rate.Date != null)
                {
                    found = await _dataContext.CurrencyRates.AsNoTracking().FirstOrDefaultAsync(x =>
                        x.BaseCode.Equals(rate.BaseCode) && x.ExchangeCode.Equals(rate.ExchangeCode) &&
                        x.Date.Equals(rate.Date));
                }

                // Missing dates become local DateTime.Now rather than UTC.
                rate.Date ??= DateTime.Now;

                if (found == null)
                {
                    _dataContext.CurrencyRates.Add(rate);
                    updated.Add(rate);
                }
                else
                {
                    // The matched row keeps its own Id; only these five values are copied from the
                    // incoming rate.
                    found.BaseCode = rate.BaseCode;

                    found.ExchangeCode = rate.ExchangeCode;

                    found.Rate = rate.Rate;

                    found.Date = rate.Date;

                    found.Note = rate.Note;

                    // found was read with AsNoTracking, so Update attaches it and marks it
                    // modified.
                    _dataContext.CurrencyRates.Update(found);

                    updated.Add(found);
                }
            }

            // Lookups read the database, not pending additions. Two new rates in one batch with
            // the same base code, exchange code and date are therefore both added.
            await _dataContext.SaveChangesAsync();

            return updated;
        }
    }
}
