using GALREVAN.Framework.Entities;

namespace GALREVAN.Dictionary.Entities;

public class Bank : AuditableEntity
{
    // The key: a bank's Code can change, and a deleted bank's Code can be saved again.
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string EnName { get; set; }
    public string CountryCode { get; set; }
    public bool NapasSupported { get; set; }
    public string AtmBin { get; set; }
    public string SwiftCode { get; set; }
    public string CharterCapital { get; set; }
    public string Headquarters { get; set; }
    public string Website { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string Description { get; set; }
    public bool IsDeleted { get; set; }
}
