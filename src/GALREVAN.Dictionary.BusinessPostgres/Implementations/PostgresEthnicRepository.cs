/*
 * Serves Ethnic rows from the Postgres DbContext and caches single records by id under an
 * "ethnic-" key. GetFilterAsync and GetAllActiveAsync build ordered queries and page them through
 * the framework paging extensions. SaveAsync and DeleteAsync commit through SaveChangesAsync and
 * then remove the affected ids from the cache, so GetAsync reloads them.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations;

public class PostgresEthnicRepository : IEthnicRepository
{
    private readonly DictionaryPostgresDbContext _dataContext;
    private readonly ICacheService _cacheService;
    private const string CachePrefix = "ethnic-";

    public PostgresEthnicRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    public async Task<Pagination<Ethnic>> GetFilterAsync(EthnicQueryModel queryModel)
    {
        // Missing paging values default to page 1 of size 20; the defaults are written back into
        // the caller's queryModel.
        queryModel.PageSize ??= 20;
        queryModel.CurrentPage ??= 1;
        var query = _dataContext.Ethnics.AsQueryable();
        if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            query = query.Where(sp => sp.OtherName.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                               sp.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
        }

        // A row passes if any term appears in Name or OtherName, ignoring case; this is AND-ed
        // with FullTextSearch when both are given.
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            var predicate = LinqKit.PredicateBuilder.New<Ethnic>();
            foreach (var ts in queryModel.ListTextSearch)
            {
                predicate = predicate.Or(x => x.Name.ToLower().Contains(ts.ToLower())
                                                || x.OtherName.ToLower().Contains(ts.ToLower()));
            }
            query = query.Where(predicate);
        }

        string sort = string.Empty;
        // An empty sort or "+Order" orders by Order and passes an empty sort string; other values
        // go through FormatSortInput to GetPagedAsync.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("+Order"))
        {
            query = query.OrderBy(x => x.Order);
        }
        else
        {
            sort = queryModel.Sort.FormatSortInput();
        }

        return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
    }

    /// <summary>
    /// Returns every Ethnic row ordered by Order as a single page of size int.MaxValue.
    /// </summary>
    public async Task<Pagination<Ethnic>> GetAllActiveAsync()
    {
        int currentPage = 1;
        int pageSize = int.MaxValue;
        var query = _dataContext.Ethnics.AsQueryable().OrderBy(o => o.Order);
        string sort = "";

        return await query.GetPagedOrderAsync(currentPage, pageSize, sort);
    }

    public async Task<Ethnic?> GetAsync(Guid id)
    {
        string key = BuildCacheKey(id.ToString());
        return await _cacheService.GetOrCreate<Ethnic?>(key, async () =>
        {
            return await _dataContext.Ethnics.FirstOrDefaultAsync(x => x.Id == id);
        });
    }

    /// <summary>
    /// Name must be non-blank, or ArgumentException("NameMissing") is thrown before any lookup. An
    /// unknown Id is replaced by a new Guid and inserted; a known one has model mapped onto the
    /// stored entity by the ignore-null mapper. The cache is cleared for model.Id, which for an
    /// insert is the new Guid.
    /// </summary>
    public async Task<Ethnic> SaveAsync(Ethnic model)
    {
        if (string.IsNullOrWhiteSpace(model.Name))
        {
            throw new ArgumentException("NameMissing");
        }

        var updatedModel = await GetAsync(model.Id);
        if (updatedModel == null)
        {
            model.Id = Guid.NewGuid();
            await _dataContext.Ethnics.AddAsync(model);
        }
        else
        {
            updatedModel = AutoMapperUtils.GetIgnoreNullMapper<Ethnic, Ethnic>().Map(model, updatedModel);
            _dataContext.Ethnics.Update(updatedModel);
        }

        await _dataContext.SaveChangesAsync();
        InvalidCache(model.Id.ToString());
        return updatedModel ?? model;
    }

    /// <summary>
    /// Removes each id that exists and skips the rest, commits once, then clears the cache for
    /// every requested id. Returns true whenever it completes, including for an empty array.
    /// </summary>
    public async Task<bool> DeleteAsync(Guid[] deleteIds)
    {
        foreach (Guid id in deleteIds)
        {
            Ethnic ethnic = _dataContext.Ethnics.FirstOrDefault(x => x.Id == id);
            if (ethnic != null)
            {
                _dataContext.Ethnics.Remove(ethnic);
            }
        }

        await _dataContext.SaveChangesAsync();
        Array.ForEach(deleteIds, id => InvalidCache(id.ToString()));
        return true;
    }

    private void InvalidCache(string code)
    {
        string key = BuildCacheKey(code);
        _cacheService.Remove(key);
    }

    private string BuildCacheKey(string code)
    {
        return CachePrefix + code;
    }
}
