/*
 * Reads and writes timezone records through the Postgres Entity Framework context and treats rows
 * with IsDeleted set as absent. Lookups by code go through the cache service under a "Timezone-"
 * prefixed key. Lookups by id and paged listings query the database directly. SaveAsync inserts or
 * updates, and DeleteAsync soft-deletes; both clear the affected cache keys after SaveChangesAsync
 * completes.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Timezones;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using LinqKit;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresTimezoneRepository : ITimezoneRepository
    {
        /// <summary>
        /// Prefixes the raw code in the shared cache, so code "ABC" maps to key "Timezone-ABC".
        /// </summary>
        private const string CachePrefix = "Timezone-";
        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresTimezoneRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<Timezone>> GetAllAsync(TimezoneQueryModel q)
        {
            // Defaults are written back into the caller's query model, so with nothing set the
            // result is page 1 of 20 rows; the .Value reads at the end rely on these.
            q.PageSize = q.PageSize ?? 20;
            q.CurrentPage = q.CurrentPage ?? 1;

            var query = _dataContext.Timezones.Where(sp => sp.IsDeleted == false);

            // A case-insensitive substring match on any one of Code, Name or Description keeps the
            // row.
            if (q.FullTextSearch != null && !string.IsNullOrEmpty(q.FullTextSearch))
            {
                query = query.Where(sp => sp.Code.ToLower().Contains(q.FullTextSearch.ToLower())
                                      || sp.Name.ToLower().Contains(q.FullTextSearch.ToLower())
                                      || sp.Description.ToLower().Contains(q.FullTextSearch.ToLower()));
            }
            // Each term adds an OR branch, so a row passes if any term appears in any of the three
            // fields; the result is still ANDed with the filters above.
            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.New<Timezone>();
                foreach (var item in q.ListTextSearch)
                {
                    predicate.Or(p => p.Name.ToLower().Contains(item.ToLower())
                                   || p.Code.ToLower().Contains(item.ToLower())
                                   || p.Description.ToLower().Contains(item.ToLower()));
                }
                query = query.Where(predicate);
            }
            var sortExpression = string.Empty;
            // A missing sort and an explicit "-LastModifiedOnDate" both order by Code then Name.
            // Any other value is formatted and handed to GetPagedAsync.
            if (string.IsNullOrWhiteSpace(q.Sort) || q.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Code).ThenBy(x => x.Name);
            }
            else
            {
                sortExpression = QueryUtils.FormatSortInput(q.Sort);

            }

            return await query.GetPagedAsync(q.CurrentPage.Value, q.PageSize.Value, sortExpression);
        }

        public async Task<Timezone> FindAsync(Guid id)
        {
            // Soft-deleted rows are excluded, so a deleted id yields null.
            return await _dataContext.Timezones.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id && x.IsDeleted == false);
        }

        public async Task<Timezone> FindAsync(string code)
        {
            // Unlike the id lookup, this one is cached per code, and the query that fills the
            // cache is tracked.
            var cacheKey = BuildCacheKey(code);
            return await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.Timezones.FirstOrDefaultAsync(x => x.Code == code && x.IsDeleted == false));
        }

        public async Task<Timezone> SaveAsync(Timezone timezone, Guid actorId)
        {
            if (string.IsNullOrWhiteSpace(timezone.Code))
            {
                throw new ArgumentException("CodeMissing");
            }
            // Code is matched first, so an incoming record whose code already exists updates that
            // record even if its Id differs. The Id is used only when no active record has the
            // code.
            var updatedTimezone = await FindAsync(timezone.Code);
            if (updatedTimezone == null && timezone.Id != Guid.Empty)
            {
                updatedTimezone = await FindAsync(timezone.Id);
            }
            // Read before the fields are overwritten, so a code change clears both keys. For
            // example, renaming "ABC" to "XYZ" removes "Timezone-ABC" and "Timezone-XYZ".
            var oldCode = updatedTimezone?.Code;
            if (updatedTimezone == null)
            {
                timezone.IsDeleted = false;
                timezone.CreatedByUserId = actorId;
                timezone.CreatedOnDate = DateTime.Now;
                timezone.LastModifiedByUserId = actorId;
                timezone.LastModifiedOnDate = DateTime.Now;
                await _dataContext.Timezones.AddAsync(timezone);
            }
            else
            {
                // The matched record is edited in place, which keeps its Id and creation audit
                // fields.
                updatedTimezone.Code = timezone.Code;
                updatedTimezone.Name = timezone.Name;
                updatedTimezone.Description = timezone.Description;
                updatedTimezone.Offset = timezone.Offset;
                updatedTimezone.IsDST = timezone.IsDST;
                updatedTimezone.UTC = timezone.UTC;
                updatedTimezone.Order = timezone.Order;

                updatedTimezone.LastModifiedByUserId = actorId;
                updatedTimezone.LastModifiedOnDate = DateTime.Now;
                updatedTimezone.IsDeleted = false;
                _dataContext.Timezones.Update(updatedTimezone);
            }

            // Cache keys are removed only after the save succeeds; if SaveChangesAsync throws,
            // they stay in the cache.
            await _dataContext.SaveChangesAsync();
            InvalidCache(oldCode);
            InvalidCache(timezone.Code);

            // Returns the stored instance on update and the caller's instance on insert.
            return updatedTimezone ?? timezone;
        }

        public async Task<Timezone> DeleteAsync(string code, Guid actorId)
        {
            // Only an active record with this exact code is soft-deleted. Null is returned when
            // there is none, including when it was already deleted.
            var updatedTimezone = await _dataContext.Timezones.FirstOrDefaultAsync(x => x.Code == code && x.IsDeleted == false);
            if (updatedTimezone == null) return null;
            updatedTimezone.IsDeleted = true;
            updatedTimezone.LastModifiedByUserId = actorId;
            updatedTimezone.LastModifiedOnDate = DateTime.Now;
            _dataContext.Timezones.Update(updatedTimezone);

            await _dataContext.SaveChangesAsync();
            InvalidCache(updatedTimezone.Code);
            return updatedTimezone;
        }

        private void InvalidCache(string code)
        {
            var cacheKey = BuildCacheKey(code);
            _cacheService.Remove(cacheKey);
        }

        private string BuildCacheKey(string code)
        {
            return CachePrefix + code;
        }
    }
}
