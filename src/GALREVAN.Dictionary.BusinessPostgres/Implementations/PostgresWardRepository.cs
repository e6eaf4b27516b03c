/*
 * Reads and writes ward records through the Postgres Entity Framework context, using hard deletes.
 * Lookups by integer id go through the cache service under a "Ward-" prefixed key. Lookups by
 * MaPhuongXa and filtered, paged listings query the database directly. SaveAsync and PatchAsync
 * load the current row through the cached id lookup, copy values onto it and call Update. Every
 * write path removes that id's cache key after SaveChangesAsync.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using LinqKit;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresWardRepository : IWardRepository
    {
        /// <summary>
        /// Combined with the id in BuildCacheKey, so id 42 becomes "Ward-42".
        /// </summary>
        private const string CachePrefix = "Ward-";
        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresWardRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<Ward>> GetAllAsync(WardQueryModel queryModel)
        {
            // The requested name is normalized with Utils.RemoveVietnameseSign and compared with
            // the stored NormalizedName. A blank name makes the condition true for every row.
            string nameQuery = Utils.RemoveVietnameseSign(queryModel.Name);
            var query = _dataContext.Wards.Where(x => string.IsNullOrWhiteSpace(nameQuery) || x.NormalizedName.Contains(nameQuery));
            if (!string.IsNullOrWhiteSpace(queryModel.CountryCode))
            {
                query = query.Where(x => x.CountryCode == queryModel.CountryCode);
            }
            if (queryModel.ProvinceId.HasValue)
            {
                query = query.Where(x => x.ProvinceId == queryModel.ProvinceId);
            }
            if (queryModel.DistrictId.HasValue)
            {
                // A DistrictId of 0 means any district and filters nothing.
                query = query.Where(x => queryModel.DistrictId == 0 || x.DistrictId == queryModel.DistrictId);
            }

            // MaPhuongXa is matched case-sensitively, while both name fields are lowercased on
            // both sides.
            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                query = query.Where(sp => sp.NormalizedName.ToLower().Contains(queryModel.FullTextSearch.ToLower())
                                      || sp.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower())
                                      || sp.MaPhuongXa.Contains(queryModel.FullTextSearch));
            }
            // Terms are ORed, so a ward matching any term in any of the three fields passes, on
            // top of the earlier filters.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.New<Ward>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    predicate.Or(p => p.Name.ToLower().Contains(item.ToLower())
                                   || p.NormalizedName.ToLower().Contains(item.ToLower())
                                   || p.MaPhuongXa.Contains(item));
                }
                query = query.Where(predicate);
            }
            // Cap uses a case-insensitive substring match, not equality.
            if (!string.IsNullOrEmpty(queryModel.Cap))
            {
                query = query.Where(sp => sp.Cap.ToLower().Contains(queryModel.Cap.ToLower()));
            }

            var sortExpression = string.Empty;
            // With no sort, or with "-LastModifiedOnDate", results are ordered by Id then Name.
            // Other sorts are formatted and applied by GetPagedAsync.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Id).ThenBy(x => x.Name);
            }
            else
            {
                sortExpression = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            // No paging defaults are applied here, so the caller must set CurrentPage and
            // PageSize. If either is null, .Value throws InvalidOperationException.
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpression);
        }

        public async Task<Ward> FindAsync(int id)
        {
            var cacheKey = BuildCacheKey(id);
            // The ward is read without tracking, so callers that edit it must attach it, as Update
            // does in SaveAsync and PatchAsync.
            return await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.Wards.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id));
        }

        public async Task<Ward> FindAsync(string maPhuongXa)
        {
            // Not cached and not tracked; returns the first ward with this code, or null.
            return await _dataContext.Wards.AsNoTracking().FirstOrDefaultAsync(x => x.MaPhuongXa == maPhuongXa);
        }

        public async Task<Ward> SaveAsync(Ward ward)
        {
            // Id alone decides insert versus update. The loaded instance may come from the cache
            // rather than from the database.
            var updatedWard = await FindAsync(ward.Id);
            if (updatedWard == null)
            {
                await _dataContext.Wards.AddAsync(ward);
            }
            else
            {
                // Every field listed here is overwritten, including with null or empty input
                // values.
                updatedWard.Name = ward.Name;
                updatedWard.NormalizedName = ward.NormalizedName;
                updatedWard.Prefix = ward.Prefix;
                updatedWard.ProvinceId = ward.ProvinceId;
                updatedWard.DistrictId = ward.DistrictId;
                updatedWard.CountryCode = ward.CountryCode;
                updatedWard.MaPhuongXa = ward.MaPhuongXa;
                updatedWard.MaTinhThanhPho = ward.MaTinhThanhPho;
                updatedWard.Cap = ward.Cap;
                updatedWard.MaQuanHuyen = ward.MaQuanHuyen;

                // Update attaches the untracked instance and marks it modified, so
                // SaveChangesAsync writes it.
                _dataContext.Wards.Update(updatedWard);
            }

            await _dataContext.SaveChangesAsync();
            InvalidCache(ward.Id);
            // Returns the caller's object, not the stored instance.
            return ward;
        }

        public async Task<Ward> PatchAsync(WardRequestPatchUpdateModel ward)
        {
            var updatedWard = await FindAsync(ward.Id);
            // A missing ward returns null without saving.
            if (updatedWard != null)
            {
                // Only non-empty strings and present ids overwrite. MaPhuongXa, MaTinhThanhPho,
                // Cap and MaQuanHuyen cannot be changed through a patch.
                if (!string.IsNullOrEmpty(ward.Name)) updatedWard.Name = ward.Name;
                if (!string.IsNullOrEmpty(ward.NormalizedName)) updatedWard.NormalizedName = ward.NormalizedName;
                if (!string.IsNullOrEmpty(ward.Prefix)) updatedWard.Prefix = ward.Prefix;
                if (ward.ProvinceId.HasValue) updatedWard.ProvinceId = ward.ProvinceId.Value;
                if (ward.DistrictId.HasValue) updatedWard.DistrictId = ward.DistrictId.Value;
                if (!string.IsNullOrEmpty(ward.CountryCode)) updatedWard.CountryCode = ward.CountryCode;

                _dataContext.Wards.Update(updatedWard);
                await _dataContext.SaveChangesAsync();
                InvalidCache(updatedWard.Id);
            }

            return updatedWard;
        }

        public async Task<Ward> DeleteAsync(int id)
        {
            // Hard delete through a tracked query; returns the removed entity, or null when no
            // ward has this id.
            var ward = await _dataContext.Wards.FirstOrDefaultAsync(x => x.Id == id);
            if (ward == null) return null;
            _dataContext.Wards.Remove(ward);
            await _dataContext.SaveChangesAsync();
            InvalidCache(ward.Id);
            return ward;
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
