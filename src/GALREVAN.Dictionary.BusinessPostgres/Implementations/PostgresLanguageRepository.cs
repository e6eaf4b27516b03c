/*
 * Manages languages identified by their string Code in the Postgres context. GetAllAsync applies
 * optional text-search filters and a sort, then pages the results. GetAsync reads one language
 * through the cache under "Language-" plus the code. SaveAsync requires a code and either inserts
 * or fills in the non-empty fields of the stored row. DeleteAsync removes the row for good, and
 * both write methods clear the cache key for that code after committing.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Language;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresLanguageRepository : ILanguageRepository
    {
        private const string CachePrefix = "Language-";

        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresLanguageRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        public async Task<Pagination<Language>> GetAllAsync(LanguageQueryModel queryModel)
        {
            // Defaults written back into the query model: page 1 of size 20. The .Value calls in
            // the GetPagedAsync call depend on them.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            IQueryable<Language> queryable = _dataContext.Languages.AsQueryable();

            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                // One term is matched case-insensitively as a substring of Locale, Name or
                // NativeName.
                queryable = queryable.Where(x => x.Locale.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                                            x.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                                            x.NativeName.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each term adds an Or, so a row matching any term in any of the three fields is
                // kept. This block is combined with FullTextSearch by And.
                var predicate = LinqKit.PredicateBuilder.New<Language>();

                foreach (var item in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.Locale.ToLower().Contains(item.ToLower()) ||
                                                            x.Name.ToLower().Contains(item.ToLower()) ||
                                                            x.NativeName.ToLower().Contains(item.ToLower()));
                }
                queryable = queryable.Where(predicate);
            }
            var sortingTerm = String.Empty;
            //Sort data
            if (String.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                // No sort, or "-LastModifiedOnDate", orders by Code then Name. Any other value is
                // formatted and passed to GetPagedAsync.
                queryable = queryable.OrderBy(x => x.Code).ThenBy(x => x.Name);
            }
            else
            {
                sortingTerm = QueryUtils.FormatSortInput(queryModel.Sort);
            }

            return await queryable.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortingTerm);
        }

        public async Task<Language> GetAsync(string code)
        {
            // The key uses the code exactly as given, so codes that differ only in case get
            // separate cache entries.
            var key = BuildCacheKey(code);
            return await _cacheService.GetOrCreate(key, async () =>
            {
                return await _dataContext.Languages.FirstOrDefaultAsync(x => x.Code == code);
            });
        }

        public async Task<Language> SaveAsync(Language language)
        {
            // A null, empty or whitespace code throws before any lookup or write.
            if (String.IsNullOrWhiteSpace(language.Code))
            {
                throw new ArgumentException("CodeMissing");
            }
            // The lookup goes through the cache. A code with no stored row leads to an insert of
            // the input object.
            var exist = await GetAsync(language.Code);
            if(exist == null)
            {
                await _dataContext.Languages.AddAsync(language);
            }
            else
            {
                // Partial update: a null or empty Locale, Name or NativeName keeps the stored
                // value. For example, saving Name "" leaves the old name, so this method cannot
                // clear a field.
                if(!String.IsNullOrEmpty(language.Locale))
                {
                    exist.Locale = language.Locale;
                }
                if (!String.IsNullOrEmpty(language.Name))
                {
                    exist.Name = language.Name;
                }                
                if (!String.IsNullOrEmpty(language.NativeName))
                {
                    exist.NativeName = language.NativeName;
                }
                _dataContext.Languages.Update(exist);
            }
            await _dataContext.SaveChangesAsync();
            InvalidCache(language.Code);
            // Returns the updated stored row on update, and the input object on insert.
            return exist ?? language;
        }
        public async Task<Language> DeleteAsync(string code)
        {
            // Reads directly from the database rather than the cache. A missing code returns null
            // instead of throwing.
            var language = await _dataContext.Languages.FirstOrDefaultAsync(x => x.Code == code);
            if (language == null) return null;
            _dataContext.Languages.Remove(language);
            await _dataContext.SaveChangesAsync();
            // Clears the cache entry so GetAsync stops returning the deleted language.
            InvalidCache(language.Code);
            return language;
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
