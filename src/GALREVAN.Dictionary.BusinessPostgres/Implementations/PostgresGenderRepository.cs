/*
 * Manages gender records in the Postgres context. Single reads go through the cache under
 * "gender-" plus the id, and the full list comes back as one page ordered by Order. SaveAsync
 * inserts or updates, and DeleteAsync removes rows for good in one batch. Both clear the affected
 * cache keys after committing.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresGenderRepository : IGenderRepository
    {
        private const string CachePrefix = "gender-";

        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresGenderRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        public async Task<Pagination<Gender>> GetAllActiveAsync()
        {
            //pagination
            var pageIndex = 1;
            // A page size of Int32.MaxValue makes page 1 hold every row.
            var pageSize = Int32.MaxValue;


            // Get List
            var query = _dataContext.Genders.AsQueryable().OrderBy(o => o.Order);
            return await query.GetPagedOrderAsync(pageIndex, pageSize, "");
        }

        public async Task<Gender> SaveAsync(Gender gender)
        {
            // Looks up by id through the cache. When nothing is found, the input is inserted with
            // whatever Id it carries.
            var exist = await FindAsync(gender.Id);
            if (exist == null)
            {
                _dataContext.Genders.Add(gender);
            }
            else
            {
                // Update copies Code, Name and Order onto the found record.
                exist.Code = gender.Code;
                exist.Name = gender.Name;
                exist.Order = gender.Order;

                _dataContext.Genders.Update(exist);
            }
            await _dataContext.SaveChangesAsync();
            InvalidCache(gender.Id.ToString());
            // Returns the input object on both paths, not the updated record.
            return gender;
        }

        public async Task<Gender> FindAsync(Guid id)
        {
            var key = BuildCacheKey(id.ToString());
            return await _cacheService.GetOrCreate(key, async () =>
            {
                return await _dataContext.Genders.FirstOrDefaultAsync(x => x.Id == id);
            });
        }

        public async Task<bool> DeleteAsync(Guid[] deleteIds)
        {
            foreach (var id in deleteIds)
            {
                // Runs one synchronous query per id. Ids with no row are skipped silently, and all
                // removals are committed together by the single SaveChangesAsync.
                var gender = _dataContext.Genders.FirstOrDefault(x => x.Id == id);
                if (gender != null)
                {
                    _dataContext.Genders.Remove(gender);
                }
            }
            await _dataContext.SaveChangesAsync();
            // Cache keys are removed for every requested id, including ones that had no row.
            Array.ForEach(deleteIds, id => InvalidCache(id.ToString()));
            // Returns true whenever SaveChangesAsync completes without throwing.
            return true;
        }
        private void InvalidCache(string code)
        {
            var key = BuildCacheKey(code);
            _cacheService.Remove(key);
        }
        private string BuildCacheKey(string code)
        {
            return CachePrefix + code;
        }
    }
}
