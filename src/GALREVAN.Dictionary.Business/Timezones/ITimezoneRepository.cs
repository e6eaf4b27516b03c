/*
 * Contract for time zones: paged listing, lookup by Guid id or by code, and save and delete that
 * take an actor id, with delete going by code.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.Dictionary.Business.Timezones;

public interface ITimezoneRepository
{
    Task<Pagination<Timezone>> GetAllAsync(TimezoneQueryModel q);
    Task<Timezone> FindAsync(Guid id);
    Task<Timezone> FindAsync(string code);
    Task<Timezone> SaveAsync(Timezone timezone, Guid actorId);
    Task<Timezone> DeleteAsync(string code, Guid actorId);
}
