/*
 * District query extended with a nullable DistrictId filter for wards.
 */
namespace GALREVAN.Dictionary.Models;

public class WardQueryModel : DistrictQueryModel
{
    public int? DistrictId { get; set; }
}
