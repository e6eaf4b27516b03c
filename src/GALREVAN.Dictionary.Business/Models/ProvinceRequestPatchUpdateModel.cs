/*
 * Partial-update input for provinces, given to IProvinceRepository.PatchAsync; Id is a plain int,
 * while Region and Order are nullable.
 */
namespace GALREVAN.Dictionary.Models;

public class ProvinceRequestPatchUpdateModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Code { get; set; }
    public int? Region { get; set; }
    public string CountryCode { get; set; }
    public int? Order { get; set; }
}
