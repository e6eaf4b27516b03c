/*
 * Partial-update input for a country, passed to ICountryRepository.PatchAsync. It mirrors
 * Country's fields but carries CurrencyCodes and LanguageList as plain lists rather than the
 * Currencies and Languages JSON text columns.
 */
namespace GALREVAN.Dictionary.Models;

public class CountryRequestPatchUpdateModel
{
    public string CountryCode { get; set; }
    public string ISOCode { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Capital { get; set; }
    public string PhoneCode { get; set; }
    public List<string> CurrencyCodes { get; set; }
    public string Continent { get; set; }
    public string Region { get; set; }
    public string Timezone { get; set; }
    public string GovernmentType { get; set; }
    public string IndependenceYear { get; set; }
    public string Population { get; set; }
    public List<string> LanguageList { get; set; }
    public string ImageUrl { get; set; }
    public int? Order { get; set; }
}
