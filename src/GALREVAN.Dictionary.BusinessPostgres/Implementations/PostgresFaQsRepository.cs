/*
 * Stores question-and-answer entries per application in the Postgres context, hiding soft-deleted
 * rows rather than removing them. GetAllAsync adds optional filters from the query model onto a
 * base query and passes the result to GetPagedAsync. The two FindAsync overloads read one entry
 * through the cache under a key built from its id alone. They check the application, and for one
 * overload the type, only after the entry is returned. SaveAsync and DeleteAsync both go through
 * FindAsync and remove the cache key after SaveChangesAsync, so the next read reloads from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using LinqKit;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations
{
    public class PostgresFaQsRepository : IFaQsRepository
    {
        private const string CachePrefix = "FAQ-";

        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresFaQsRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<QuestionAnswer>> GetAllAsync(
            Guid applicationId,
            FaqQueryModel queryModel)
        {
            // Defaults are written back into the caller's query model: page 1 of size 20 when
            // unset. The .Value calls passed to GetPagedAsync rely on these defaults being set
            // here.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            // Base filter: only non-deleted rows of this application. Every later filter narrows
            // this query further.
            IQueryable<QuestionAnswer> queryFaqs = _dataContext.FAQs.Where(x => x.ApplicationId == applicationId && x.IsDeleted == false);

            if (queryModel.Labels != null && queryModel.Labels.Any())
            {
                // Each label adds an Or, so a row is kept if LabelsJson contains any one of the
                // labels, compared case-insensitively as a substring of the raw JSON text. For
                // example, labels ["faq", "billing"] keep rows mentioning either one.
                var labelPredicate = PredicateBuilder.New<QuestionAnswer>();

                foreach (var label in queryModel.Labels)
                {
                    labelPredicate = labelPredicate.Or(x => x.LabelsJson.ToLower().Contains(label.ToLower()));
                }
                queryFaqs = queryFaqs.Where(labelPredicate);
            }
            if (!string.IsNullOrEmpty(queryModel.LanguageCode))
            {
                // Language is matched by containment, not equality, so "en" also matches "en-US".
                queryFaqs = queryFaqs.Where(x => x.LanguageCode.ToLower().Contains(queryModel.LanguageCode.ToLower()));
            }
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                // Type is compared by exact equality, unlike the text filters around it.
                queryFaqs = queryFaqs.Where(x => x.Type == queryModel.Type);
            }
            // A null IsPublished leaves published and unpublished rows alike. A value restricts
            // the rows to that published state.
            if (queryModel.IsPublished.HasValue)
            {
                if (queryModel.IsPublished.Value == false)
                {
                    queryFaqs = queryFaqs.Where(x => x.IsPublished == false);
                }
                else
                {
                    queryFaqs = queryFaqs.Where(x => x.IsPublished == queryModel.IsPublished);
                }
            }
            if (queryModel.RelatedObjId != null && queryModel.RelatedObjId.Any())
            {
                var labelPredicate = PredicateBuilder.New<QuestionAnswer>();

                foreach (var relatedId in queryModel.RelatedObjId)
                {
                    // Each related id is turned into its string form and searched for inside
                    // RelatedObjsJson. Any one match is enough.
                    labelPredicate = labelPredicate.Or(x => x.RelatedObjsJson.Contains(relatedId.ToString()));
                }
                queryFaqs = queryFaqs.Where(labelPredicate);
            }

            if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                // The single search term is kept if any of the five fields contains it, ignoring
                // case.
                queryFaqs = queryFaqs.Where(x => x.LanguageCode.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                x.QuickAnswer.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                                x.Question.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                                x.Answer.ToLower().Contains(queryModel.FullTextSearch.ToLower()) ||
                                                x.LabelsJson.ToLower().Contains(queryModel.FullTextSearch.ToLower()));
            }

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Terms are joined with Or, so one term matching one field keeps the row. This
                // whole block is still combined with FullTextSearch and the other filters by And.
                var predicate = PredicateBuilder.New<QuestionAnswer>();

                foreach (var item in queryModel.ListTextSearch)
                {
                    predicate = predicate.Or(x => x.LanguageCode.ToLower().Contains(item.ToLower()) ||
                                                x.Question.ToLower().Contains(item.ToLower()) ||
                                                x.QuickAnswer.ToLower().Contains(item.ToLower()) ||
                                                x.Answer.ToLower().Contains(item.ToLower()) ||
                                                x.LabelsJson.ToLower().Contains(item.ToLower()));
                }
                queryFaqs = queryFaqs.Where(predicate);
            }

            if (queryModel.ListId != null && queryModel.ListId.Count() > 0)
            {
                // Limits results to the given ids, checked against the in-memory list inside the
                // query.
                queryFaqs = queryFaqs.Where(x => queryModel.ListId.Contains(x.Id));
            }
            var sortingTerm = String.Empty;
            // No sort, or "-LastModifiedOnDate", falls back to Order then Answer and leaves
            // sortingTerm empty. Any other value is formatted and passed to GetPagedAsync instead.
            if (String.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                queryFaqs = queryFaqs.OrderBy(x => x.Order).ThenBy(x => x.Answer);
            }
            else
            {
                sortingTerm = QueryUtils.FormatSortInput(queryModel.Sort);
            }
            return await queryFaqs.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortingTerm);

        }

        public async Task<QuestionAnswer> FindAsync(Guid applicationId, Guid id)
        {
            // The key ignores applicationId, so the cache holds the entity by id alone.
            var key = BuildCacheKey(id);

            var result = await _cacheService.GetOrCreate(key, async () =>
            {
                return await _dataContext.FAQs.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id && x.IsDeleted == false);
            });

            // Ownership is checked after the cache lookup. An entry of another application yields
            // null, the same as a missing one.
            return result?.ApplicationId == applicationId ? result : null;
        }

        public async Task<QuestionAnswer> FindAsync(Guid applicationId, string type, Guid id)
        {
            var key = BuildCacheKey(id);

            var result = await _cacheService.GetOrCreate(key, async () =>
            {
                return await _dataContext.FAQs.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id && x.IsDeleted == false);
            });

            // Also requires the stored Type to equal the given type. Otherwise the entry is
            // treated as not found.
            return result?.ApplicationId == applicationId && result.Type == type ? result : null;
        }

        public async Task<QuestionAnswer> SaveAsync(Guid applicationId, string type, QuestionAnswer questionAnswer, Guid actorId)
        {
            QuestionAnswer exist = null;
            // An empty id means a new entry: a fresh Guid is assigned and no lookup is done. A
            // non-empty id that FindAsync cannot return also goes down the insert path and keeps
            // the given id.
            if (questionAnswer.Id == Guid.Empty)
            {
                questionAnswer.Id = Guid.NewGuid();
            }
            else
            {
                exist = await FindAsync(applicationId, questionAnswer.Id);
            }

            // The type argument overrides the input's Type. This is why the update branch copies
            // it back as well.
            questionAnswer.Type = type;
            if (exist == null)
            {
                // Insert path: both timestamps use local DateTime.Now, and the entry is bound to
                // the calling application.
                questionAnswer.CreatedOnDate = DateTime.Now;
                questionAnswer.CreatedByUserId = actorId;
                questionAnswer.LastModifiedOnDate = DateTime.Now;
                questionAnswer.LastModifiedByUserId = actorId;
                questionAnswer.ApplicationId = applicationId;

                _dataContext.FAQs.Add(questionAnswer);
            }
            else
            {
                // Update copies only the content fields and the modification stamps.
                // CreatedOnDate, CreatedByUserId, ApplicationId and IsDeleted keep their stored
                // values.
                exist.LanguageCode = questionAnswer.LanguageCode;
                exist.Type = questionAnswer.Type;
                exist.Question = questionAnswer.Question;
                exist.QuickAnswer = questionAnswer.QuickAnswer;
                exist.Answer = questionAnswer.Answer;
                exist.LabelsObjs = questionAnswer.LabelsObjs;
                exist.RelatedObjs = questionAnswer.RelatedObjs;
                exist.IsPublished = questionAnswer.IsPublished;
                exist.LastModifiedOnDate = DateTime.Now;
                exist.LastModifiedByUserId = actorId;

                // FindAsync reads with AsNoTracking, so exist is detached. Update attaches it and
                // marks it modified for SaveChangesAsync.
                _dataContext.FAQs.Update(exist);
            }

            await _dataContext.SaveChangesAsync();
            // The cache entry is cleared only after the commit, so a later FindAsync rereads the
            // saved row.
            InvalidCache(questionAnswer.Id);
            // Returns the updated stored entity on update, and the input object on insert.
            return exist ?? questionAnswer;
        }
        public async Task<QuestionAnswer> DeleteAsync(Guid applicationId, string type, Guid id)
        {
            // Uses the type-aware lookup, so a wrong application or type raises the same not-found
            // error as a missing id.
            var exist = await FindAsync(applicationId, type, id);
            if (exist == null)
            {
                throw new ArgumentException("QuestionAnswerNotFound");
            }
            // Soft delete: the row stays, but every query here filters on IsDeleted and so skips
            // it afterwards.
            exist.IsDeleted = true;
            _dataContext.FAQs.Update(exist);
            await _dataContext.SaveChangesAsync();
            InvalidCache(id);
            return exist;
        }

        private void InvalidCache(Guid id)
        {
            var key = BuildCacheKey(id);
            _cacheService.Remove(key);
        }

        private string BuildCacheKey(Guid id)
        {
            return CachePrefix + id.ToString();
        }
    }
}
