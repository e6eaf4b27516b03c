/*
 * Stores car brands in PostgreSQL through DictionaryPostgresDbContext and keeps a per-Id cache in
 * front of single-record reads. Lookups by Id go through ICacheService under a "CarBrand-" key,
 * while lookups by Code and the paged listing always query the database. SaveAsync chains both
 * lookups to choose between an insert and a partial update. SaveAsync and DeleteAsync drop the
 * cached entry only after SaveChangesAsync returns, so a write that throws leaves the cache as it
 * was.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Business.CarBrand;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations;

public class PostgresCarBrandRepository : ICarBrandRepository
{
    private const string CachePrefix = "CarBrand-";
    private readonly DictionaryPostgresDbContext _dataContext;
    private readonly ICacheService _cacheService;

    public PostgresCarBrandRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// Mutates the passed query model, filling in a page size of 20 and page 1 when they are
    /// absent. The free-text filter and the list filter are combined with AND, and the terms inside
    /// the list are combined with OR. All matches are case-insensitive substring tests on Code,
    /// Name and Models. For example, FullTextSearch "to" plus ListTextSearch ["camry", "vios"]
    /// keeps brands containing "to" that also contain either term.
    /// </summary>
    public async Task<Pagination<CarBrand>> GetAllAsync(CarBrandQueryModel q)
    {
        q.PageSize = q.PageSize ?? 20;
        q.CurrentPage = q.CurrentPage ?? 1;
        var result = _dataContext.CarBrands.Where(x => true);
        if (q.FullTextSearch != null && !string.IsNullOrEmpty(q.FullTextSearch))
        {
            result = result.Where(sp => sp.Code.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                                        sp.Name.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                                        sp.Models.ToLower().Contains(q.FullTextSearch.ToLower()));
        }

        if (q.ListTextSearch != null && q.ListTextSearch.Any())
        {
            var predicate = LinqKit.PredicateBuilder.New<CarBrand>();
            foreach (var ts in q.ListTextSearch)
            {
                predicate = predicate.Or(p => p.Name.ToLower().Contains(ts.ToLower()) || p.Code.ToLower().Contains(ts.ToLower()) || p.Models.ToLower().Contains(ts.ToLower()));
            }

            result = result.Where(predicate);
        }

        var sortExpression = string.Empty;
        // An empty sort or "-LastModifiedOnDate" falls back to ordering by Code then Name and
        // passes an empty sort expression. Any other value is reformatted by
        // QueryUtils.FormatSortInput and handed to GetPagedAsync instead.
        if (string.IsNullOrWhiteSpace(q.Sort) || q.Sort.Equals("-LastModifiedOnDate"))
        {
            result = result.OrderBy(x => x.Code).ThenBy(x => x.Name);
        }
        else
        {
            sortExpression = QueryUtils.FormatSortInput(q.Sort);
        }

        return await result.GetPagedAsync(q.CurrentPage.Value, q.PageSize.Value, sortExpression);
    }

    /// <summary>
    /// Goes straight to the database, because cache keys are built only from Id. The returned
    /// entity is untracked.
    /// </summary>
    public async Task<CarBrand> FindAsync(string code)
    {
        return await _dataContext.CarBrands.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);
    }

    /// <summary>
    /// Cached by Id. On a miss, the factory loads an untracked row, so the returned entity is not
    /// attached to _dataContext.
    /// </summary>
    public async Task<CarBrand> FindAsync(Guid id)
    {
        var cacheKey = BuildCacheKey(id);
        return await _cacheService.GetOrCreate<CarBrand>(cacheKey, async () =>
        {
            return await _dataContext.CarBrands.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        });
    }

    /// <summary>
    /// Upsert that looks up by Id (through the cache) and then by Code. A brand sent with an
    /// unknown or empty Id but an existing Code therefore updates that row instead of inserting a
    /// second one. actorId is not read.
    /// </summary>
    public async Task<CarBrand> SaveAsync(CarBrand carBrand, Guid actorId)
    {
        if (string.IsNullOrWhiteSpace(carBrand.Code))
        {
            throw new ArgumentException("CodeMissing");
        }

        var exist = await FindAsync(carBrand.Id);
        if (exist == null)
        {
            exist = await FindAsync(carBrand.Code);
        }

        if (exist == null)
        {
            // New brand: an empty Id is replaced with a fresh Guid, and a missing Order defaults
            // to 0 before insertion.
            if (carBrand.Id == Guid.Empty)
            {
                carBrand.Id = Guid.NewGuid();
            }

            if (!carBrand.Order.HasValue)
            {
                carBrand.Order = 0;
            }

            await _dataContext.CarBrands.AddAsync(carBrand);
        }
        else
        {
            // Partial merge: only a non-empty Code or Name, a non-null ModelLists and an Order
            // with a value overwrite the stored brand; every other field keeps its current value.
            // exist is untracked, so Update attaches it and marks it modified.
            if (!string.IsNullOrEmpty(carBrand.Code))
            {
                exist.Code = carBrand.Code;
            }

            if (!string.IsNullOrEmpty(carBrand.Name))
            {
                exist.Name = carBrand.Name;
            }

            if (carBrand.ModelLists != null)
            {
                exist.ModelLists = carBrand.ModelLists;
            }

            if (carBrand.Order.HasValue)
            {
                exist.Order = carBrand.Order;
            }

            _dataContext.CarBrands.Update(exist);
        }

        await _dataContext.SaveChangesAsync();

        // exist is null only on insert, so this invalidates the matched row's Id on update and the
        // new Id on insert. On update, the returned object is the merged stored row rather than
        // the argument.
        InvalidCache(exist?.Id ?? carBrand.Id);

        return exist ?? carBrand;
    }

    public async Task<CarBrand> DeleteAsync(Guid id, Guid actorId)
    {
        // Loaded with tracking, unlike the Find methods, so Remove can delete it directly. An
        // unknown Id returns null without saving or touching the cache.
        var deletedCarBrand = await _dataContext.CarBrands.FirstOrDefaultAsync(x => x.Id == id);
        if (deletedCarBrand == null) return null;
        _dataContext.CarBrands.Remove(deletedCarBrand);

        await _dataContext.SaveChangesAsync();

        InvalidCache(deletedCarBrand.Id);

        return deletedCarBrand;
    }

    private void InvalidCache(Guid id)
    {
        var cacheKey = BuildCacheKey(id);
        _cacheService.Remove(cacheKey);
    }

    /// <summary>
    /// Example: Id 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives
    /// "CarBrand-3f2504e0-4f89-11d3-9a0c-0305e82c3301", using Guid's default hyphenated format.
    /// </summary>
    private string BuildCacheKey(Guid id)
    {
        return CachePrefix + id.ToString();
    }
}
