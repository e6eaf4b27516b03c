/*
 * Stores and queries system parameter categories for each application through the Postgres EF Core
 * context, with a cache in front of lookups by id. GetAllAsync builds a filtered, sorted and paged
 * query. SaveAsync inserts or updates a row after IsKeyAvailable checks that the key is unique.
 * Deletes are soft and only set IsDeleted. Each write calls SaveChangesAsync first and then
 * removes the cache entry for that id, so the next cached FindAsync reloads the row from the
 * database.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using LinqKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations.SystemParameters
{
    public class PostgresSysParamCategoryRepository : ISysParamCategoryRepository
    {
        /// <summary>
        /// Cache keys are this prefix followed by the id's string form, for example
        /// "SysParamCategory-" plus a Guid.
        /// </summary>
        private const string CachePrefix = "SysParamCategory-";

        private readonly DictionaryPostgresDbContext _dataContext;

        private readonly ICacheService _cacheService;
        public PostgresSysParamCategoryRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        /// <summary>
        /// Filters are added one after another and combine with AND. CurrentPage and PageSize are
        /// read with .Value, so both must be set.
        /// </summary>
        public async Task<Pagination<SysParamCategoryModel>> GetAllAsync(Guid applicationId, SysParamCategoryQueryModel queryModel)
        {
            var query = _dataContext.SysParamCategories
                        .AsNoTracking()
                        .Where(q => q.ApplicationId == applicationId);


            // List Id
            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                query = query.Where(q => queryModel.ListId.Contains(q.Id));
            }

            //  Status
            if (queryModel.IsActive.HasValue)
            {
                query = query.Where(q => q.IsActive == queryModel.IsActive.Value);
            }

            //  Deleted
            if (queryModel.IsDeleted.HasValue)
            {
                query = query.Where(q => q.IsDeleted == queryModel.IsDeleted.Value);
            }
            else
            {
                // When IsDeleted is not given, soft-deleted rows are left out by default.
                query = query.Where(q => q.IsDeleted == false);
            }

            //Text Search
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Text-search terms are ORed together: a row matches when its Key or Value
                // contains any one term, compared in lower case.
                var predicate = PredicateBuilder.New<SysParamCategory>();
                foreach (var ts in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.Key.ToLower().Contains(ts.ToLower()) || x.Value.ToLower().Contains(ts.ToLower()));
                }
                query = query.Where(predicate);
            }

            if (!string.IsNullOrWhiteSpace(queryModel.FullTextSearch))
            {
                var fullTextSearch = queryModel.FullTextSearch.ToLower();
                // This filter is ANDed with the term list above, so a row must satisfy both when
                // both are given.
                query = query.Where(x => x.Key.ToLower().Contains(fullTextSearch) || x.Value.ToLower().Contains(fullTextSearch));
            }

            // Sắp xếp
            string orderBy = string.Empty;
            // An empty sort or "-LastModifiedOnDate" uses Order then Value, and orderBy stays
            // empty. Any other sort string is formatted and passed to GetPagedAsync.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Order).ThenBy(x => x.Value);
            }
            else
            {
                orderBy = QueryUtils.FormatSortInput(queryModel.Sort);
            }
            return (await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy)).AutoMap<SysParamCategory, SysParamCategoryModel>();
        }
        public async Task<SysParamCategory> FindAsync(Guid id)
        {
            // This lookup is not scoped to an application, skips the cache and can return
            // soft-deleted rows.
            return await _dataContext.SysParamCategories.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<SysParamCategory> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id.ToString());
            // On a cache miss the row is loaded and stored. The key holds only the id, so the
            // application is checked after retrieval and a row from another application yields
            // null. Soft-deleted rows are not filtered out.
            var category = await _cacheService.GetOrCreate(cacheKey,
                async () => await _dataContext.SysParamCategories.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync());
            return category?.ApplicationId == applicationId ? category : null;
        }

        public async Task<SysParamCategory> FindAsync(Guid applicationId, string key)
        {
            // Soft-deleted rows can match here, unlike in IsKeyAvailable.
            return await _dataContext.SysParamCategories.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Key == key);
        }

        public async Task<SysParamCategory> SaveAsync(Guid applicationId, SysParamCategory category, Guid actorId)
        {
            if (string.IsNullOrWhiteSpace(category.Key))
                throw new ArgumentException("KeyMissing");

            if (string.IsNullOrWhiteSpace(category.Value))
                throw new ArgumentException("ValueMissing");

            // exist is set only when an id is supplied and a row with that id exists in this
            // application. Otherwise the create path runs and keeps a supplied non-empty id.
            SysParamCategory exist = null;
            if (category.Id != Guid.Empty)
            {
                exist = await _dataContext.SysParamCategories.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == category.Id);
            }

            if (exist == null)
            {
                // A null catId means create mode, so any live row with the same key blocks the
                // insert.
                if (!await IsKeyAvailable(applicationId, category.Key, null))
                    throw new ArgumentException("KeyExists");

                if (category.Id == Guid.Empty) category.Id = Guid.NewGuid();
                category.ApplicationId = applicationId;
                category.CreatedByUserId = actorId;
                category.LastModifiedByUserId = actorId;
                category.CreatedOnDate = System.DateTime.Now;
                category.LastModifiedOnDate = System.DateTime.Now;

                await _dataContext.SysParamCategories.AddAsync(category);
            }
            else
            {
                // Passing the row's own id lets an update keep its current key.
                if (!await IsKeyAvailable(applicationId, category.Key, category.Id))
                    throw new ArgumentException("KeyExists");

                exist.ApplicationId = applicationId;
                exist.Key = category.Key;
                exist.Value = category.Value;
                exist.Note = category.Note;
                exist.IsActive = category.IsActive;
                exist.Order = category.Order;
                exist.LastModifiedByUserId = actorId;
                exist.LastModifiedOnDate = System.DateTime.Now;
                _dataContext.SysParamCategories.Update(exist);
            }

            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after the commit succeeds. category.Id equals exist.Id on
            // the update path.
            InvalidCache(category.Id.ToString());

            return exist ?? category;
        }

        public async Task<SysParamCategory> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
        {
            // This goes through the cached, application-scoped FindAsync, so an id from another
            // application throws IdMissing.
            var exist = await FindAsync(applicationId, id);
            if (exist == null) throw new ArgumentException("IdMissing");

            exist.IsDeleted = true;
            _dataContext.SysParamCategories.Update(exist);
            await _dataContext.SaveChangesAsync();

            InvalidCache(exist.Id.ToString());

            return exist;
        }
        public async Task<IEnumerable<SysParamCategory>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds, Guid actorId)
        {
            var deletedParams = new List<SysParamCategory>();
            // A missing id throws before SaveChangesAsync, so no row in the batch is committed.
            foreach (var id in deleteIds)
            {
                var exist = await FindAsync(applicationId, id);
                if (exist == null) throw new ArgumentException("IdMissing");

                exist.IsDeleted = true;
                exist.LastModifiedByUserId = actorId;
                exist.LastModifiedOnDate = System.DateTime.Now;
                _dataContext.SysParamCategories.Update(exist);
                deletedParams.Add(exist);
            }
            await _dataContext.SaveChangesAsync();
            // Cache entries are removed only after the whole batch is saved.
            deletedParams.ForEach(x => InvalidCache(x.Id.ToString()));
            return deletedParams;
        }

        /// <summary>
        /// Only non-deleted rows in the application count. For example, if key "A" belongs to row
        /// X, a call with catId X returns true, a call with another id returns false, and a call
        /// with null returns false.
        /// </summary>
        public virtual async Task<bool> IsKeyAvailable(Guid applicationId, string key, Guid? catId)
        {
            var category = await _dataContext.SysParamCategories.AsNoTracking().FirstOrDefaultAsync(w => w.ApplicationId == applicationId && w.Key == key && w.IsDeleted == false);

            if (category == null) return true;

            if (catId == null) return false; // create mode

            return category.Id == catId.Value;
        }

        private void InvalidCache(string id)
        {
            // Removing the entry makes the next FindAsync(applicationId, id) read fresh data from
            // the database.
            var itemKey = BuildCacheKey(id);
            _cacheService.Remove(itemKey);
        }

        private string BuildCacheKey(string id)
        {
            return CachePrefix + id;
        }
    }
}
