/*
 * Ward record with an int Id, names and a prefix, the int ProvinceId and DistrictId, a
 * CountryCode, and the MaTinhThanhPho, Cap, MaQuanHuyen and MaPhuongXa fields; IWardRepository
 * looks wards up by MaPhuongXa.
 */
namespace GALREVAN.Dictionary.Entities;

public class Ward
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Prefix { get; set; }
    public int ProvinceId { get; set; }
    public int DistrictId { get; set; }
    public string CountryCode { get; set; }
    public string MaTinhThanhPho { get; set; }
    public string Cap { get; set; }
    public string MaQuanHuyen { get; set; }
    public string MaPhuongXa { get; set; }
}
