/*
 * Time zone record with a code, name, description, a double Offset, a DST flag, UTC text, order
 * and an IsDeleted flag, inheriting AuditableEntity.
 */
using GALREVAN.Framework.Entities;

namespace GALREVAN.Dictionary.Entities;

public class Timezone : AuditableEntity
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public double Offset { get; set; }
    public bool IsDST { get; set; }
    public string UTC { get; set; }
    public int Order { get; set; }
    public bool IsDeleted { get; set; }
}
