/*
 * Customs branch record with a code, names, contact fields and an IsActive flag; because ParentId
 * is nullable, a branch may have no parent.
 */
namespace GALREVAN.Dictionary.Entities;

public class CustomsBranch
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Phone { get; set; }
    public string Fax { get; set; }
    public string Email { get; set; }
    public bool IsActive { get; set; }
    public Guid? ParentId { get; set; }
}
