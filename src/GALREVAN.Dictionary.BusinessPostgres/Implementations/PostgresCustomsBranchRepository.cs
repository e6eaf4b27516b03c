/*
 * Stores and reads customs branch records through an Entity Framework context, with a cache in
 * front of lookups by id. Cached keys join a fixed prefix and the id. Each save or delete removes
 * the affected keys after SaveChangesAsync, so the next read reloads from the database. The
 * filtered query is built from optional filters and then handed to shared paging extensions.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresCustomsBranchRepository : ICustomsBranchRepository
    {
        private const string CachePrefix = "customs-branch-";

        private readonly DictionaryPostgresDbContext _dataContext;

        private readonly ICacheService _cacheService;

        public PostgresCustomsBranchRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<CustomsBranch>> GetFilterAsync(CustomsBranchQueryModel queryModel)
        {
            var predicate = PredicateBuilder.New<CustomsBranch>();

            // Defaults are written back into the caller's query model (page 1, 20 rows), so the
            // later .Value reads cannot fail.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

            var data = _dataContext.CustomsBranchs.AsQueryable();

            if (queryModel.Code != null && !string.IsNullOrEmpty(queryModel.Code))
            {
                data = data.Where(sp => sp.Code == queryModel.Code);
            }

            if (queryModel.IsActive != null)
            {
                data = data.Where(sp => sp.IsActive == queryModel.IsActive.Value);
            }

            if (queryModel.ParentId != null)
            {
                data = data.Where(sp => sp.ParentId == queryModel.ParentId.Value);
            }

            // The OR predicate is applied only when at least one term exists, so an empty list
            // leaves the query unfiltered.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // A term matches when any of the six fields contains it, ignoring case. Terms are
                // joined with OR, so "a" and "b" return rows matching either.
                foreach (var ts in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(o => o.Code.ToLower().Contains(ts.ToLower()) ||
                                                  o.Name.ToLower().Contains(ts.ToLower()) ||
                                                  o.NormalizedName.ToLower().Contains(ts.ToLower()) ||
                                                  o.Phone.ToLower().Contains(ts.ToLower()) ||
                                                  o.Fax.ToLower().Contains(ts.ToLower()) ||
                                                  o.Email.ToLower().Contains(ts.ToLower()));
                }

                data = data.Where(predicate);
            }

            string sorting = string.Empty;

            // A blank sort or "-LastModifiedOnDate" orders by Code then Name and passes an empty
            // sort string. Any other value is reformatted and passed to the paging helper.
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

        public async Task<Pagination<CustomsBranch>> GetAllActiveAsync()
        {
            int currentPage = 1;

            // Page 1 with Int32.MaxValue rows returns every active row in one page.
            int pageSize = Int32.MaxValue;

            var data = _dataContext.CustomsBranchs.AsQueryable().Where(sp => sp.IsActive == true);

            string sorting = "+ParentId";

            return await data.GetPagedOrderAsync(currentPage, pageSize, sorting);
        }

        public async Task<CustomsBranch> GetByIdAsync(Guid id)
        {
            var key = BuildCacheKey(id.ToString());

            return await _cacheService.GetOrCreate(key,
                async () => await _dataContext.CustomsBranchs.FirstOrDefaultAsync(x => x.Id == id));
        }

        public async Task<CustomsBranch> SaveAsync(CustomsBranch model)
        {
            if (String.IsNullOrWhiteSpace(model.Code))
            {
                throw new ArgumentException(nameof(Models.Resource.CodeMissing));
            }

            // The record comes through the cache, so it may not be tracked by this context; Update
            // attaches it.
            var old = await GetByIdAsync(model.Id);

            if (old == null)
            {
                // An Id that matches no record is replaced with a new Guid.
                model.Id = Guid.NewGuid();

                await _dataContext.CustomsBranchs.AddAsync(model);
            }
            else
            {
                // Incoming values are mapped onto the stored record, and the merged record is
                // saved and returned.
                old = AutoMapperUtils.GetIgnoreNullMapper<CustomsBranch, CustomsBranch>().Map(model, old);

                _dataContext.CustomsBranchs.Update(old);
            }

            await _dataContext.SaveChangesAsync();

            // For inserts the key uses the newly generated Id.
            InvalidCache(model.Id.ToString());

            return old ?? model;
        }

        public async Task<bool> DeleteAsync(Guid[] deleteIds)
        {
            foreach (var id in deleteIds)
            {
                // Ids with no matching row are skipped, and all removals are saved in one call.
                var model = _dataContext.CustomsBranchs.FirstOrDefault(x => x.Id == id);

                if (model != null)
                {
                    _dataContext.CustomsBranchs.Remove(model);
                }
            }

            await _dataContext.SaveChangesAsync();
            // Cache keys are removed for every requested id, found or not, and the method returns
            // true regardless of how many rows were deleted.
            Array.ForEach(deleteIds, id => InvalidCache(id.ToString()));

            return true;
        }

        private void InvalidCache(string code)
        {
            var key = BuildCacheKey(code);
            _cacheService.Remove(key);
        }

        /// <summary>
        /// Both callers pass id text, giving keys like "customs-branch-" followed by the Guid.
        /// </summary>
        private string BuildCacheKey(string code)
        {
            return CachePrefix + code;
        }
    }
}
