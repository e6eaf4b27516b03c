/*
 * Handles Bank records in the Postgres dictionary context, with soft deletion through IsDeleted
 * and a cache keyed by bank code. Every read path and the delete lookup skip deleted rows.
 * GetAllAsync builds filters, ordering and paging in one method. SaveAsync finds the current row
 * through the cached GetAsync, then inserts or updates it and stamps audit fields with the actor
 * and DateTime.Now. Both save and delete clear the affected cache keys after the database write.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Business.Bank;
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
    public class PostgresServerBankRepository : IBankRepository
    {
        /// <summary>
        /// Keys have the form prefix plus code. For example, code "VCB" gives "bank-VCB".
        /// </summary>
        private const string CachePrefix = "bank-";
        private readonly DictionaryPostgresDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public PostgresServerBankRepository(DictionaryPostgresDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Pagination<Bank>> GetAllAsync(BankQueryModel q)
        {
            // Missing paging values default to 20 rows on page 1. The defaults are written back
            // into the caller's query model.
            q.PageSize = q.PageSize.HasValue ? q.PageSize.Value : 20;
            q.CurrentPage = q.CurrentPage.HasValue ? q.CurrentPage.Value : 1;
            // Soft-deleted banks never appear in listings.
            var query = _dataContext.Banks.Where(sp => sp.IsDeleted == false);
            if (q.CountryCode != null && !string.IsNullOrEmpty(q.CountryCode))
            {
                query = query.Where(sp => sp.CountryCode == q.CountryCode);
            }

            if (q.FullTextSearch != null && !string.IsNullOrEmpty(q.FullTextSearch))
            {
                // A row matches if the text appears in any of ten text columns, compared in lower
                // case.
                query = query.Where(sp =>
                    sp.Code.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.Name.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.ShortName.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.PhoneNumber.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.Email.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.Website.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.SwiftCode.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.Headquarters.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.Description.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                    sp.EnName.ToLower().Contains(q.FullTextSearch.ToLower()));
            }

            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                // Each term adds an Or branch over the same ten columns, so a bank matching any
                // one term passes. The result is joined with AND to the country and full-text
                // filters.
                var predicate = PredicateBuilder.New<Bank>();
                foreach (var ts in q.ListTextSearch)
                {
                    predicate = predicate.Or(p =>
                        (p.Name.ToLower().Contains(ts.ToLower()) ||
                         p.Code.ToLower().Contains(ts.ToLower()) ||
                         p.EnName.ToLower().Contains(ts.ToLower()) ||
                         p.ShortName.ToLower().Contains(ts.ToLower()) ||
                         p.PhoneNumber.ToLower().Contains(ts.ToLower()) ||
                         p.Email.ToLower().Contains(ts.ToLower()) ||
                         p.Website.ToLower().Contains(ts.ToLower()) ||
                         p.SwiftCode.ToLower().Contains(ts.ToLower()) ||
                         p.Headquarters.ToLower().Contains(ts.ToLower()) ||
                         p.Description.ToLower().Contains(ts.ToLower())
                        )
                    );
                }

                query = query.Where(predicate);
            }

            var sortForQuery = string.Empty;
            // A blank sort or "-LastModifiedOnDate" gives the fixed order Code then Name, with an
            // empty sort string sent to paging. Other sort strings are formatted and left to
            // GetPagedAsync.
            if (string.IsNullOrWhiteSpace(q.Sort)
                || q.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Code).ThenBy(x => x.Name);
            }
            else
            {
                sortForQuery = q.Sort.FormatSortInput();
            }

            return await query.GetPagedAsync(q.CurrentPage.Value,
                q.PageSize.Value, sortForQuery);
        }


        /// <summary>
        /// Returns only a non-deleted bank with this exact code, cached under BuildCacheKey(code).
        /// </summary>
        public async Task<Bank?> GetAsync(string code)
        {
            var cacheKey = BuildCacheKey(code);

            return await _cacheService.GetOrCreate(cacheKey, async () =>
                await _dataContext.Banks
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Code == code && x.IsDeleted == false)
            );
        }

        /// <summary>
        /// code is the key of the row to replace, and bank.Code is its new value, so a bank can be
        /// renamed. For example, code "ABC" with bank.Code "XYZ" updates the ABC row to XYZ and
        /// clears both "bank-XYZ" and "bank-ABC".
        /// </summary>
        public async Task<Bank> SaveAsync(string code, Bank bank, Guid actorId)
        {
            if (string.IsNullOrWhiteSpace(bank.Code))
            {
                throw new ArgumentException("CodeMissing");
            }

            // GetAsync skips deleted rows, so a soft-deleted code is not found here and a new bank
            // row is added.
            var currentBank = await GetAsync(code);
            if (currentBank == null)
            {
                // New rows start active, with creator and last modifier both set to actorId at the
                // same local time.
                bank.IsDeleted = false;
                bank.CreatedByUserId = actorId;
                bank.CreatedOnDate = DateTime.Now;
                bank.LastModifiedByUserId = actorId;
                bank.LastModifiedOnDate = DateTime.Now;
                await _dataContext.Banks.AddAsync(bank);
            }
            else
            {
                currentBank.Code = bank.Code;
                currentBank.Name = bank.Name;
                currentBank.ShortName = bank.ShortName;
                currentBank.EnName = bank.EnName;
                currentBank.CountryCode = bank.CountryCode;
                currentBank.NapasSupported = bank.NapasSupported;
                currentBank.AtmBin = bank.AtmBin;
                currentBank.SwiftCode = bank.SwiftCode;
                currentBank.CharterCapital = bank.CharterCapital;
                currentBank.Headquarters = bank.Headquarters;
                currentBank.Website = bank.Website;
                currentBank.Email = bank.Email;
                currentBank.PhoneNumber = bank.PhoneNumber;
                currentBank.Description = bank.Description;

                currentBank.LastModifiedByUserId = actorId;
                currentBank.LastModifiedOnDate = DateTime.Now;
                // An update also clears IsDeleted, though the lookup above has already excluded
                // deleted rows.
                currentBank.IsDeleted = false;

                _dataContext.Banks.Update(currentBank);
            }

            await _dataContext.SaveChangesAsync();
            InvalidCache(bank.Code);
            InvalidCache(code);
            // Returns the updated existing entity, or the newly added one when there was none.
            return currentBank ?? bank;
        }

        public async Task<Bank> DeleteAsync(string code, Guid actorId)
        {
            // Loads a tracked, non-deleted row. Returns null when the code is missing or already
            // deleted.
            var updatedBank = await _dataContext.Banks.FirstOrDefaultAsync(x => x.Code == code && x.IsDeleted == false);
            if (updatedBank == null) return null;

            // Soft delete: the row stays, is flagged as deleted and is stamped with the actor, and
            // its cache key is cleared so GetAsync stops returning it.
            updatedBank.IsDeleted = true;
            updatedBank.LastModifiedByUserId = actorId;
            updatedBank.LastModifiedOnDate = DateTime.Now;
            _dataContext.Banks.Update(updatedBank);
            await _dataContext.SaveChangesAsync();
            InvalidCache(updatedBank.Code);
            return updatedBank;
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
