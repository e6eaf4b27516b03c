/*
 * Country record keyed by CountryCode, holding descriptive text fields plus two lists, currency
 * codes and languages. Both lists are stored as JSON text in Currencies and Languages and exposed
 * through unmapped list views.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.Dictionary.Entities;

public class Country
{
    /// <summary>
    /// [Key] makes the string CountryCode the primary key in place of an Id property.
    /// </summary>
    [Key]
    public string CountryCode { get; set; }
    public string ISOCode { get; set; }
    public string Name { get; set; }
    public string NormalizedName { get; set; }
    public string Capital { get; set; }
    public string PhoneCode { get; set; }
    public string Currencies { get; set; }
    public string Continent { get; set; }
    public string Region { get; set; }
    public string Timezone { get; set; }
    public string GovernmentType { get; set; }
    public string IndependenceYear { get; set; }
    public string Population { get; set; }
    public string Languages { get; set; }
    public string ImageUrl { get; set; }
    public int? Order { get; set; }

    /// <summary>
    /// When Currencies is null or empty, this reads as null rather than an empty list, and setting
    /// null stores null.
    /// </summary>
    [NotMapped]
    public List<string> CurrencyCodes
    {
        get => JsonListView.Read<string>(Currencies);
        set => Currencies = JsonListView.Write(value);
    }

    [NotMapped]
    public List<string> LanguageList
    {
        get => JsonListView.Read<string>(Languages);
        set => Languages = JsonListView.Write(value);
    }
}
