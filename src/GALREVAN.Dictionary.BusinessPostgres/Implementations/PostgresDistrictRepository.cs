/*
 * Reads and writes District rows through the Postgres DbContext and caches single districts looked
 * up by id. GetAllAsync builds a filtered, ordered query and hands it to GetPagedAsync for paging.
 * FindAsync(int) goes through the cache under a "District-" key. SaveAsync, PatchAsync and
 * DeleteAsync commit with SaveChangesAsync and then remove that id's cache entry, so the next id
 * lookup reads the database again. FindAsync(string) reads the database directly and never touches
 * the cache.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations;

public class PostgresDistrictRepository : IDistrictRepository
{
    private readonly DictionaryPostgresDbContext _dataContext;
    private readonly ICacheService _cacheService;
    /// <summary>
    /// Prefix for every cache key built here; id 42 becomes "District-42".
    /// </summary>
    private const string CachePrefix = "District-";

    public PostgresDistrictRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
    {
        _dataContext = dataContext;
        _cacheService = cacheService;
    }

    public async Task<Pagination<District>> GetAllAsync(DistrictQueryModel queryModel)
    {
        // Name is passed through RemoveVietnameseSign and matched against NormalizedName; a blank
        // result makes the first clause true, so no name filter applies.
        string nameQuery = queryModel.Name.RemoveVietnameseSign();
        IQueryable<District> query = _dataContext.Districts
            .Where(x => string.IsNullOrWhiteSpace(nameQuery) || x.NormalizedName.Contains(nameQuery));

        // Each filter below narrows the query further, so all supplied filters must hold together.
        if (!string.IsNullOrWhiteSpace(queryModel.CountryCode))
        {
            query = query.Where(x => x.CountryCode == queryModel.CountryCode);
        }

        if (queryModel.ProvinceId.HasValue)
        {
            query = query.Where(x => x.ProvinceId == queryModel.ProvinceId);
        }

        if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
        {
            query = query.Where(sp => sp.NormalizedName.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                               sp.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                               sp.MaQuanHuyen.Contains(queryModel.FullTextSearch));
        }

        // Terms are OR-ed: a district passes if any term appears in Name or NormalizedName
        // ignoring case, or in MaQuanHuyen with case. The combined predicate is then AND-ed with
        // the other filters.
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            var predicate = LinqKit.PredicateBuilder.New<District>();
            foreach (var ts in queryModel.ListTextSearch)
            {
                predicate = predicate.Or(p => p.Name.ToLower().Contains(ts.ToLower()) ||
                                            p.NormalizedName.ToLower().Contains(ts.ToLower()) ||
                                            p.MaQuanHuyen.Contains(ts));
            }
            query = query.Where(predicate);
        }

        if (!string.IsNullOrEmpty(queryModel.Cap))
        {
            query = query.Where(sp => sp.Cap.ToLower().Contains(queryModel.Cap.ToLower()));
        }

        string sort = string.Empty;
        // A missing sort or "-LastModifiedOnDate" orders by CountryCode then Name and passes an
        // empty sort string; any other value is reformatted by FormatSortInput and left for
        // GetPagedAsync to apply.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
        {
            query = query.OrderBy(x => x.CountryCode).ThenBy(x => x.Name);
        }
        else
        {
            sort = queryModel.Sort.FormatSortInput();
        }

        // The caller must set CurrentPage and PageSize; .Value on a null one throws
        // InvalidOperationException.
        return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sort);
    }

    /// <summary>
    /// Cached by id; on a miss the loader reads the row without change tracking.
    /// </summary>
    public async Task<District?> FindAsync(int id)
    {
        string key = BuildCacheKey(id.ToString());
        return await _cacheService.GetOrCreate<District?>(key, async () =>
        {
            return await _dataContext.Districts.AsNoTracking().FirstOrDefaultAsync((x) => x.Id == id);
        });
    }

    /// <summary>
    /// Looks up by MaQuanHuyen, untracked and uncached; returns null when no row matches.
    /// </summary>
    public async Task<District?> FindAsync(string maQuanHuyen)
    {
        return await _dataContext.Districts.AsNoTracking().FirstOrDefaultAsync((x) => x.MaQuanHuyen == maQuanHuyen);
    }

    /// <summary>
    /// Inserts when FindAsync(id) finds nothing; otherwise copies the listed fields onto the found
    /// entity and marks it updated. The argument is returned, not the entity saved in the update
    /// case.
    /// </summary>
    public async Task<District> SaveAsync(District district)
    {
        var existing = await FindAsync(district.Id);
        if (existing == null)
        {
            await _dataContext.Districts.AddAsync(district);
        }
        else
        {
            existing.Name = district.Name;
            existing.NormalizedName = district.NormalizedName;
            existing.Prefix = district.Prefix;
            existing.ProvinceId = district.ProvinceId;
            existing.CountryCode = district.CountryCode;
            existing.MaTinhThanhPho = district.MaTinhThanhPho;
            existing.Cap = district.Cap;
            existing.MaQuanHuyen = district.MaQuanHuyen;
            _dataContext.Districts.Update(existing);
        }

        await _dataContext.SaveChangesAsync();
        // Cache removal follows the commit, so a later FindAsync reloads the saved row.
        InvalidCache(district.Id);
        return district;
    }

    /// <summary>
    /// Applies only non-empty strings and a present ProvinceId; other stored fields stay unchanged.
    /// Returns null without saving when the id is not found.
    /// </summary>
    public async Task<District?> PatchAsync(DistrictRequestPatchUpdateModel district)
    {
        var updatedDistrict = await FindAsync(district.Id);
        if (updatedDistrict != null)
        {
            if (!string.IsNullOrEmpty(district.Name))
            {
                updatedDistrict.Name = district.Name;
            }

            if (!string.IsNullOrEmpty(district.NormalizedName))
            {
                updatedDistrict.NormalizedName = district.NormalizedName;
            }

            if (!string.IsNullOrEmpty(district.Prefix))
            {
                updatedDistrict.Prefix = district.Prefix;
            }

            if (district.ProvinceId.HasValue)
            {
                updatedDistrict.ProvinceId = district.ProvinceId.Value;
            }

            if (!string.IsNullOrEmpty(district.CountryCode))
            {
                updatedDistrict.CountryCode = district.CountryCode;
            }

            _dataContext.Districts.Update(updatedDistrict);
            await _dataContext.SaveChangesAsync();
            InvalidCache(updatedDistrict.Id);
        }

        return updatedDistrict;
    }

    /// <summary>
    /// Loads the row tracked and removes it; returns null when the id does not exist, leaving the
    /// cache untouched.
    /// </summary>
    public async Task<District> DeleteAsync(int id)
    {
        var district = await _dataContext.Districts.FirstOrDefaultAsync(x => x.Id == id);
        if (district == null) return null;
        _dataContext.Districts.Remove(district);

        await _dataContext.SaveChangesAsync();
        InvalidCache(district.Id);

        return district;
    }

    private void InvalidCache(int id)
    {
        string key = BuildCacheKey(id.ToString());
        _cacheService.Remove(key);
    }

    private string BuildCacheKey(string id)
    {
        return CachePrefix + id;
    }
}
