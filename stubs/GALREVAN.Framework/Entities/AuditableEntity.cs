// Stand-in for the maker's GALREVAN.Framework: who created and last changed a row, and when.
namespace GALREVAN.Framework.Entities;

public abstract class AuditableEntity
{
    public Guid? CreatedByUserId { get; set; }
    public DateTime? CreatedOnDate { get; set; }
    public Guid? LastModifiedByUserId { get; set; }
    public DateTime? LastModifiedOnDate { get; set; }
}
