/*
 * Reads and writes Province rows in the Postgres dictionary context, with a cache in front of
 * lookups by id. BuildQueryable turns a ProvinceQueryModel into filters joined with AND.
 * GetAllAsync then adds ordering and paging, and ListAllAsync adds ordering and returns every
 * match. SaveAsync, PatchAsync and DeleteAsync load the row, write through SaveChangesAsync and
 * then drop the cached entry for that id. After that drop, the next FindAsync(int) reads the
 * database again.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresProvinceRepository : IProvinceRepository
    {
        /// <summary>
        /// Keys have the form prefix plus id. For example, id 7 gives "Province-7". BuildCacheKey
        /// builds the key for both the FindAsync(int) read and the InvalidCache removal, so both
        /// always agree.
        /// </summary>
        private const string CachePrefix = "Province-";
        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresProvinceRepository(DictionaryPostgresDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Returns one page of filtered provinces. CurrentPage and PageSize are read with .Value
        /// and no default, so callers must set both or .Value throws.
        /// </summary>
        public async Task<Pagination<Province>> GetAllAsync(ProvinceQueryModel queryModel)
        {
            var query = BuildQueryable(queryModel);
            var sortForQuery = string.Empty;
            // "-LastModifiedOnDate" counts as no sort here, so both cases order by Order and then
            // Name. An empty sort string is then passed to paging.
            if (string.IsNullOrWhiteSpace(queryModel.Sort)
                || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Order).ThenBy(x => x.Name);
            }
            else
            {
                // Any other sort string is formatted and passed to GetPagedAsync rather than
                // applied here.
                sortForQuery = queryModel.Sort.FormatSortInput();
            }

            return await query.GetPagedAsync(queryModel.CurrentPage.Value,
                queryModel.PageSize.Value, sortForQuery);
        }

        /// <summary>
        /// Uses the same filters and sort choice as GetAllAsync but with no paging. Here a custom
        /// sort goes through ApplySorting before the whole result is loaded.
        /// </summary>
        public async Task<List<Province>> ListAllAsync(ProvinceQueryModel queryModel)
        {
            var query = BuildQueryable(queryModel);
            if (string.IsNullOrWhiteSpace(queryModel.Sort)
                || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Order).ThenBy(x => x.Name);
            }
            else
            {
                var sortForQuery = queryModel.Sort.FormatSortInput();
                query = query.ApplySorting(sortForQuery);
            }

            return await query.ToListAsync();
        }

        /// <summary>
        /// Every filter below is added only when its input is present. With an empty model the
        /// query returns all provinces.
        /// </summary>
        private IQueryable<Province> BuildQueryable(ProvinceQueryModel queryModel)
        {
            // The input name goes through RemoveVietnameseSign and is then matched against
            // NormalizedName, not Name.
            var nameQuery = queryModel.Name.RemoveVietnameseSign();

            // nameQuery is a captured local, so a blank value makes this condition true for every
            // row and nothing is filtered.
            var query = _dataContext.Provinces.Where(x => string.IsNullOrWhiteSpace(nameQuery)
                                                          || x.NormalizedName.Contains(nameQuery));

            if (!string.IsNullOrWhiteSpace(queryModel.CountryCode))
            {
                query = query.Where(x => x.CountryCode == queryModel.CountryCode);
            }


            if (!string.IsNullOrWhiteSpace(queryModel.MaTinhThanhPho))
            {
                // This substring match on MaTinhThanhPho does not lower-case either side, unlike
                // the Code and Name matches.
                query = query.Where(x => x.MaTinhThanhPho.Contains(queryModel.MaTinhThanhPho));
            }

            if (!string.IsNullOrEmpty(queryModel.Cap))
            {
                // Cap is matched as a substring with both sides lower-cased, so "TH" and "th"
                // match alike.
                query = query.Where(sp => sp.Cap.ToLower().Contains(queryModel.Cap.ToLower()));
            }

            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                // A row matches if the text appears in Code, in Name, or in MaTinhThanhPho. The
                // last of these is compared without lower-casing.
                query = query.Where(sp =>
                    sp.Code.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                    sp.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                    sp.MaTinhThanhPho.Contains(queryModel.FullTextSearch));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each term adds one Or branch. For the terms ["ha", "nam"], a row is kept if Name
                // or Code contains either term in any case, or MaTinhThanhPho contains either term
                // exactly. That combined clause is then joined with AND to the other filters.
                var predicate = PredicateBuilder.New<Province>();
                foreach (var ts in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(p =>
                        (p.Name.ToLower().Contains(ts.ToLower()) ||
                         p.Code.ToLower().Contains(ts.ToLower()) ||
                         p.MaTinhThanhPho.Contains(ts)
                        )
                    );
                }

                query = query.Where(predicate);
            }

            return query;
        }

        /// <summary>
        /// Cached under BuildCacheKey(id). The loader reads with AsNoTracking, so the entity it
        /// returns is not tracked by this context.
        /// </summary>
        public async Task<Province?> FindAsync(int id)
        {
            var cacheKey = BuildCacheKey(id);

            return await _cacheService.GetOrCreate(cacheKey, async () =>
                await _dataContext.Provinces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == id)
            );
        }

        /// <summary>
        /// Looks up by exact MaTinhThanhPho with no cache, so writes never need to clear anything
        /// for this key.
        /// </summary>
        public async Task<Province?> FindAsync(string maTinhThanhPho)
        {
            return await _dataContext.Provinces
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.MaTinhThanhPho == maTinhThanhPho);
        }

        /// <summary>
        /// Acts as an upsert on province.Id. The existing row comes from the cache-backed
        /// FindAsync, and its fields are copied over and marked modified. The method returns the
        /// argument, not the loaded instance.
        /// </summary>
        public async Task<Province> SaveAsync(Province province)
        {
            var currentProvince = await FindAsync(province.Id);
            if (currentProvince == null)
            {
                await _dataContext.Provinces.AddAsync(province);
            }
            else
            {
                currentProvince.Name = province.Name;
                currentProvince.NormalizedName = province.NormalizedName;
                currentProvince.Code = province.Code;
                currentProvince.Region = province.Region;
                currentProvince.CountryCode = province.CountryCode;
                currentProvince.MaTinhThanhPho = province.MaTinhThanhPho;
                currentProvince.Cap = province.Cap;
                currentProvince.Order = province.Order;

                // The loaded instance comes from AsNoTracking or the cache, so Update attaches it
                // and marks it modified before the save.
                _dataContext.Provinces.Update(currentProvince);
            }

            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after the save succeeds. If SaveChangesAsync throws, the
            // old cached value stays.
            InvalidCache(province.Id);
            return province;
        }


        /// <summary>
        /// Applies only the fields that were sent. Strings overwrite only when non-empty and Region
        /// and Order only when they have a value. MaTinhThanhPho and Cap are never changed here.
        /// </summary>
        public async Task<Province> PatchAsync(ProvinceRequestPatchUpdateModel province)
        {
            var updatedProvince = await FindAsync(province.Id);
            if (updatedProvince != null)
            {
                if (!string.IsNullOrEmpty(province.Name))
                {
                    updatedProvince.Name = province.Name;
                }

                if (!string.IsNullOrEmpty(province.NormalizedName))
                {
                    updatedProvince.NormalizedName = province.NormalizedName;
                }

                if (!string.IsNullOrEmpty(province.Code))
                {
                    updatedProvince.Code = province.Code;
                }

                if (province.Region.HasValue)
                {
                    updatedProvince.Region = province.Region;
                }

                if (!string.IsNullOrEmpty(province.CountryCode))
                {
                    updatedProvince.CountryCode = province.CountryCode;
                }

                if (province.Order is not null)
                {
                    updatedProvince.Order = province.Order.Value;
                }

                _dataContext.Provinces.Update(updatedProvince);
                await _dataContext.SaveChangesAsync();
                InvalidCache(updatedProvince.Id);
            }

            // This is null when no province has the id, and then nothing is saved.
            return updatedProvince;
        }

        public async Task<Province> DeleteAsync(int id)
        {
            // Loads a tracked entity straight from the database, bypassing the cache, and removes
            // the row for good. Returns null when the id does not exist.
            var province = await _dataContext.Provinces.FirstOrDefaultAsync(x => x.Id == id);
            if (province == null) return null;
            _dataContext.Provinces.Remove(province);
            await _dataContext.SaveChangesAsync();
            InvalidCache(province.Id);
            return province;
        }

        private void InvalidCache(int id)
        {
            var cacheKey = BuildCacheKey(id);
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(int id)
        {
            return $"{CachePrefix}{id}";
        }
    }
}
