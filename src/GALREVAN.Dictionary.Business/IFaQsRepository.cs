/*
 * Contract for question-and-answer entries, with every call scoped by an application id. A single
 * entry is found by id alone or by type and id; save and delete also take the type, and save takes
 * an actor id.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business;

public interface IFaQsRepository
{
    Task<Pagination<QuestionAnswer>> GetAllAsync(Guid applicationId, FaqQueryModel queryModel);
    Task<QuestionAnswer> FindAsync(Guid applicationId, Guid id);
    Task<QuestionAnswer> FindAsync(Guid applicationId, string type, Guid id);
    Task<QuestionAnswer> SaveAsync(Guid applicationId, string type, QuestionAnswer questionAnswer, Guid actorId);
    Task<QuestionAnswer> DeleteAsync(Guid applicationId, string type, Guid id);
}
