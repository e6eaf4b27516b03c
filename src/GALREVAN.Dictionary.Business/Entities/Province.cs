/*
 * Province record with an int Id, names, Code, optional Region, CountryCode and MaTinhThanhPho and
 * Cap fields, which IProvinceRepository and ProvinceQueryModel use to find and filter provinces.
 */
namespace GALREVAN.Dictionary.Entities;

public class Province
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Code { get; set; }
    public int? Region { get; set; }
    public string CountryCode { get; set; }
    public string MaTinhThanhPho { get; set; }
    public string Cap { get; set; }
    public int Order { get; set; }
}
