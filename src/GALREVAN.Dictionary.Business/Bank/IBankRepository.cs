/*
 * Contract for storing banks: paged listing filtered by BankQueryModel, lookup by code, and
 * code-addressed save and delete that take an actor id.
 */
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Bank;

public interface IBankRepository
{
    Task<Pagination<Entities.Bank>> GetAllAsync(BankQueryModel q);
    Task<Entities.Bank> GetAsync(string code);
    Task<Entities.Bank> SaveAsync(string code, Entities.Bank bank, Guid actorId);
    Task<Entities.Bank> DeleteAsync(string code, Guid actorId);
}
