/*
 * Contract for languages addressed by string code: paged listing by LanguageQueryModel, lookup,
 * save and delete, none taking an actor id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Language;

public interface ILanguageRepository
{
    Task<Pagination<Entities.Language>> GetAllAsync(LanguageQueryModel queryModel);
    Task<Entities.Language> GetAsync(string code);
    Task<Entities.Language> SaveAsync(Entities.Language language);
    Task<Entities.Language> DeleteAsync(string code);
}
