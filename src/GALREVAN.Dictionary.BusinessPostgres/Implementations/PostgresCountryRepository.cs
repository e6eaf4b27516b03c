/*
 * Stores countries in PostgreSQL through DictionaryPostgresDbContext, keyed by CountryCode, with a
 * cache in front of single-country reads. FindAsync serves reads by code from ICacheService under
 * a "Country-" key. SaveAsync and PatchAsync also use it to find the row to change. SaveAsync
 * replaces every writable field, PatchAsync overwrites only the fields the request supplies, and
 * DeleteAsync removes the row. Each of the three drops the cached entry for the code once
 * SaveChangesAsync returns. The paged listing bypasses the cache and queries the table directly.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Country;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations;

public class PostgresCountryRepository : ICountryRepository
{
    private const string CachePrefix = "Country-";
    private readonly DictionaryPostgresDbContext _dataContext;
    private readonly ICacheService _cacheService;

    public PostgresCountryRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// Mutates the query model with defaults of 20 rows per page and page 1. FullTextSearch and
    /// each ListTextSearch term are case-insensitive substring tests across thirteen text columns.
    /// The list terms are ORed together, and that result is ANDed with FullTextSearch and with the
    /// exact CountryCode and ISOCode filters.
    /// </summary>
    public async Task<Pagination<Entities.Country>> GetAllAsync(CountryQueryModel queryModel)
    {
        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

        var result = _dataContext.Countries.AsQueryable();

        if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            result = result.Where(x => x.CountryCode.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Capital.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.ISOCode.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.PhoneCode.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Currencies.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Continent.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Region.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Timezone.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.GovernmentType.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.IndependenceYear.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Population.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                       x.Languages.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
        }

        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            // Each loop iteration gets its own ts, so every term keeps its own value inside the
            // built expression. With terms ["asia", "euro"], a country matches if any of the
            // columns contains either term.
            var predicate = LinqKit.PredicateBuilder.New<Entities.Country>();
            foreach (var ts in queryModel.ListTextSearch)
            {
                predicate = predicate.Or(x => x.CountryCode.ToLower().Contains(ts.ToLower()) ||
                                              x.Capital.ToLower().Contains(ts.ToLower()) ||
                                              x.Name.ToLower().Contains(ts.ToLower()) ||
                                              x.ISOCode.ToLower().Contains(ts.ToLower()) ||
                                              x.PhoneCode.ToLower().Contains(ts.ToLower()) ||
                                              x.Currencies.ToLower().Contains(ts.ToLower()) ||
                                              x.Continent.ToLower().Contains(ts.ToLower()) ||
                                              x.Region.ToLower().Contains(ts.ToLower()) ||
                                              x.Timezone.ToLower().Contains(ts.ToLower()) ||
                                              x.GovernmentType.ToLower().Contains(ts.ToLower()) ||
                                              x.IndependenceYear.ToLower().Contains(ts.ToLower()) ||
                                              x.Population.ToLower().Contains(ts.ToLower()) ||
                                              x.Languages.ToLower().Contains(ts.ToLower()));
            }

            result = result.Where(predicate);
        }

        // These are exact-value filters, unlike the substring searches above. Each applies only
        // when the model supplies a non-empty value.
        if (!string.IsNullOrEmpty(queryModel.CountryCode))
        {
            result = result.Where(q => q.CountryCode.Equals(queryModel.CountryCode));
        }

        if (!string.IsNullOrEmpty(queryModel.ISOCode))
        {
            result = result.Where(q => q.ISOCode.Equals(queryModel.ISOCode));
        }

        var sortExpression = string.Empty;
        // The default ordering is Order, then CountryCode, then Name, used when Sort is empty or
        // "-LastModifiedOnDate". Otherwise the formatted Sort string is passed to GetPagedAsync
        // and no ordering is applied here.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
        {
            result = result.OrderBy(x => x.Order).ThenBy(x => x.CountryCode).ThenBy(x => x.Name);
        }
        else
        {
            sortExpression = QueryUtils.FormatSortInput(queryModel.Sort);
        }

        return await result.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpression);
    }

    /// <summary>
    /// The cache key and the query both use the code exactly as given, so "fr" and "FR" map to
    /// different cache entries. The loaded entity is untracked.
    /// </summary>
    public async Task<Entities.Country> FindAsync(string countryCode)
    {
        var cacheKey = BuildCacheKey(countryCode);
        return await _cacheService.GetOrCreate(cacheKey, async () =>
        {
            return await _dataContext.Countries.AsNoTracking().FirstOrDefaultAsync(x => x.CountryCode == countryCode);
        });
    }

    /// <summary>
    /// Upsert keyed by CountryCode. An unknown code inserts the argument itself. A known code
    /// copies every listed field from the argument onto the stored row, null or empty values
    /// included, so fields the caller leaves unset are cleared. The method returns the argument,
    /// not the stored row, even on update.
    /// </summary>
    public async Task<Entities.Country> SaveAsync(Entities.Country country)
    {
        if (string.IsNullOrWhiteSpace(country.CountryCode))
        {
            throw new ArgumentException("CountryCodeMissing");
        }

        var exist = await FindAsync(country.CountryCode);
        if (exist == null)
        {
            await _dataContext.Countries.AddAsync(country);
        }
        else
        {
            exist.ISOCode = country.ISOCode;
            exist.Name = country.Name;
            exist.NormalizedName = country.NormalizedName;
            exist.Capital = country.Capital;
            exist.PhoneCode = country.PhoneCode;
            exist.CurrencyCodes = country.CurrencyCodes;
            exist.Continent = country.Continent;
            exist.Region = country.Region;
            exist.Timezone = country.Timezone;
            exist.GovernmentType = country.GovernmentType;
            exist.IndependenceYear = country.IndependenceYear;
            exist.Population = country.Population;
            exist.LanguageList = country.LanguageList;
            exist.ImageUrl = country.ImageUrl;
            exist.Order = country.Order;
            // exist came untracked from FindAsync, possibly from the cache, so Update attaches it
            // and marks its properties modified.
            _dataContext.Countries.Update(exist);
        }

        await _dataContext.SaveChangesAsync();

        // Invalidated after the save so the next FindAsync reloads the written values. If
        // SaveChangesAsync throws, this line is never reached and the cache is left unchanged.
        InvalidCache(country.CountryCode);

        return country;
    }

    /// <summary>
    /// Partial update: a string field changes only when non-empty, CurrencyCodes and LanguageList
    /// only when they hold at least one item, and Order only when it has a value. This means an
    /// empty string or empty list cannot clear a stored value. For example, a request with
    /// CountryCode "FR" and Capital "Paris" changes only Capital. An unknown code returns null
    /// without saving or touching the cache.
    /// </summary>
    public async Task<Entities.Country> PatchAsync(CountryRequestPatchUpdateModel country)
    {
        if (string.IsNullOrWhiteSpace(country.CountryCode))
        {
            throw new ArgumentException("CountryCodeMissing");
        }

        var updatedCountry = await FindAsync(country.CountryCode);
        if (updatedCountry != null)
        {
            if (!string.IsNullOrEmpty(country.ISOCode))
            {
                updatedCountry.ISOCode = country.ISOCode;
            }

            if (!string.IsNullOrEmpty(country.Name))
            {
                updatedCountry.Name = country.Name;
            }

            if (!string.IsNullOrEmpty(country.NormalizedName))
            {
                updatedCountry.NormalizedName = country.NormalizedName;
            }

            if (!string.IsNullOrEmpty(country.Capital))
            {
                updatedCountry.Capital = country.Capital;
            }

            if (!string.IsNullOrEmpty(country.PhoneCode))
            {
                updatedCountry.PhoneCode = country.PhoneCode;
            }

            if (country.CurrencyCodes != null && country.CurrencyCodes.Count > 0)
            {
                updatedCountry.CurrencyCodes = country.CurrencyCodes;
            }

            if (!string.IsNullOrEmpty(country.Continent))
            {
                updatedCountry.Continent = country.Continent;
            }

            if (!string.IsNullOrEmpty(country.Region))
            {
                updatedCountry.Region = country.Region;
            }

            if (!string.IsNullOrEmpty(country.Timezone))
            {
                updatedCountry.Timezone = country.Timezone;
            }

            if (!string.IsNullOrEmpty(country.GovernmentType))
            {
                updatedCountry.GovernmentType = country.GovernmentType;
            }

            if (!string.IsNullOrEmpty(country.IndependenceYear))
            {
                updatedCountry.IndependenceYear = country.IndependenceYear;
            }

            if (!string.IsNullOrEmpty(country.Population))
            {
                updatedCountry.Population = country.Population;
            }

            if (country.LanguageList != null && country.LanguageList.Count > 0)
            {
                updatedCountry.LanguageList = country.LanguageList;
            }

            if (!string.IsNullOrEmpty(country.ImageUrl))
            {
                updatedCountry.ImageUrl = country.ImageUrl;
            }

            if (country.Order.HasValue)
            {
                updatedCountry.Order = country.Order;
            }

            // Same attach-and-mark-modified step as in SaveAsync, because updatedCountry is an
            // untracked instance from FindAsync.
            _dataContext.Countries.Update(updatedCountry);
            await _dataContext.SaveChangesAsync();

            InvalidCache(country.CountryCode);
        }

        return updatedCountry;
    }

    public async Task<Entities.Country> DeleteAsync(string countryCode)
    {
        // Tracked load, unlike FindAsync, so Remove can act on it directly. An unknown code
        // returns null and nothing is saved.
        var country = await _dataContext.Countries.FirstOrDefaultAsync(x => x.CountryCode == countryCode);
        if (country == null) return null;
        _dataContext.Countries.Remove(country);

        await _dataContext.SaveChangesAsync();

        InvalidCache(country.CountryCode);

        return country;
    }

    private void InvalidCache(string countryCode)
    {
        var cacheKey = BuildCacheKey(countryCode);
        _cacheService.Remove(cacheKey);
    }

    /// <summary>
    /// Example: "FR" gives "Country-FR". No case normalisation is applied.
    /// </summary>
    private string BuildCacheKey(string countryCode)
    {
        return CachePrefix + countryCode;
    }
}
