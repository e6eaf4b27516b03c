/*
 * District patch input extended with a nullable DistrictId for wards.
 */
namespace GALREVAN.Dictionary.Models;

public class WardRequestPatchUpdateModel : DistrictRequestPatchUpdateModel
{
    public int? DistrictId { get; set; }
}
