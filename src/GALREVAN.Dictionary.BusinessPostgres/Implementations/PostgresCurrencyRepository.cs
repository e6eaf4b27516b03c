/*
 * Manages the currency list and caches single-currency lookups by code. Listing searches code,
 * name and native name, then pages the result. Lookup by code goes through the cache service under
 * a key made of a fixed prefix and the code. Save and delete write to the database first and then
 * remove that key, so the next lookup reloads from the database.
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
    public class PostgresCurrencyRepository : ICurrencyRepository
    {
        private const string CachePrefix = "currency-";

        private readonly DictionaryPostgresDbContext _dataContext;

        private readonly ICacheService _cacheService;

        public PostgresCurrencyRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<Currency>> GetAllAsync(CurrencyQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            var data = _dataContext.Currencies.AsQueryable();

            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                // Free text matches as a case-insensitive substring of code, name or native name,
                // so "dol" matches a name containing "Dollar".
                data = data.Where(x => x.Code.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.NativeName.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // List terms are OR'ed: a currency passes if any term is a substring of any of its
                // three text fields.
                var predicate = PredicateBuilder.New<Currency>();

                foreach (var ts in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.Name.ToLower().Contains(ts.ToLower()) ||
                                                  x.Code.ToLower().Contains(ts.ToLower()) ||
                                                  x.NativeName.ToLower().Contains(ts.ToLower()));
                }

                data = data.Where(predicate);
            }

            string sorting = string.Empty;

            // Default order is code then name; any other sort value goes through FormatSortInput
            // to the paged reader.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                data = data.OrderBy(x => x.Code).ThenBy(x => x.Name);
            }
            else
            {
                sorting = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await data.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sorting);
        }

        /// <summary>
        /// The cache entry is created from an untracked query on an exact code match. A code with
        /// no row is passed to GetOrCreate as a null result.
        /// </summary>
        public async Task<Currency> FindAsync(string code)
        {
            var key = BuildCacheKey(code);

            return await _cacheService.GetOrCreate(key,
                async () =>
                    await _dataContext.Currencies.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code));
        }

        public async Task<Currency> SaveAsync(Currency currency)
        {
            // The exception message is the literal text "CodeMissing", the name of the resource
            // rather than its value.
            if (String.IsNullOrWhiteSpace(currency.Code))
            {
                throw new ArgumentException(nameof(Models.Resource.CodeMissing));
            }

            // The existing row may come from the cache and is untracked, so it is attached later
            // with Update.
            var x = await FindAsync(currency.Code);

            if (x == null)
            {
                await _dataContext.Currencies.AddAsync(currency);
            }
            else
            {
                // Merge rules: empty strings never overwrite stored values. For example, a call
                // with only Name set changes just the name and keeps the stored symbol and format.
                if (!string.IsNullOrEmpty(currency.Symbol))
                {
                    x.Symbol = currency.Symbol;
                }

                if (!string.IsNullOrEmpty(currency.Format))
                {
                    x.Format = currency.Format;
                }

                // A rounding of zero or less is treated as not supplied.
                if (currency.Rounding > 0)
                {
                    x.Rounding = currency.Rounding;
                }

                if (!string.IsNullOrEmpty(currency.Name))
                {
                    x.Name = currency.Name;
                }
                
                if (!string.IsNullOrEmpty(currency.NativeName))
                {
                    x.NativeName = currency.NativeName;
                }

                _dataContext.Currencies.Update(x);
            }

            await _dataContext.SaveChangesAsync();

            // The key is removed only after the save succeeds; if SaveChangesAsync throws, the
            // cached entry stays.
            InvalidCache(currency.Code);

            // Returns the merged existing entity when one was found, otherwise the newly added
            // argument.
            return x ?? currency;
        }

        public async Task<Currency> DeleteAsync(string code)
        {
            // This query is tracked, unlike FindAsync, so Remove can act on the loaded entity
            // without attaching it.
            var currency = await _dataContext.Currencies.FirstOrDefaultAsync(x => x.Code == code);
            if (currency == null) return null;
            _dataContext.Currencies.Remove(currency);
            await _dataContext.SaveChangesAsync();
            InvalidCache(currency.Code);
            return currency;
        }

        private void InvalidCache(string code)
        {
            var key = BuildCacheKey(code);
            _cacheService.Remove(key);
        }

        /// <summary>
        /// For example, code "USD" gives key "currency-USD". Codes differing only in case get
        /// separate keys.
        /// </summary>
        private string BuildCacheKey(string code)
        {
            return CachePrefix + code;
        }
    }
}
