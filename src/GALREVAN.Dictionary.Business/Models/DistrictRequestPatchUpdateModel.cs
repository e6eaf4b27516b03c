/*
 * Partial-update input for districts, extended by WardRequestPatchUpdateModel; Id is a plain int,
 * while ProvinceId is nullable.
 */
namespace GALREVAN.Dictionary.Models;

public class DistrictRequestPatchUpdateModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Prefix { get; set; }
    public int? ProvinceId { get; set; }
    public string CountryCode { get; set; }
}
