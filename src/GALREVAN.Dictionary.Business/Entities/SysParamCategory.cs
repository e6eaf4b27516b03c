/*
 * System parameter entry for one ApplicationId: a Key with its Value and note, active and deleted
 * flags, and an order, inheriting AuditableEntity.
 */
using GALREVAN.Framework.Entities;

namespace GALREVAN.Dictionary.Entities;

public class SysParamCategory : AuditableEntity
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public string Note { get; set; }
    public bool IsActive { get; set; }
    public int Order { get; set; }
    public bool IsDeleted { get; set; }
}
