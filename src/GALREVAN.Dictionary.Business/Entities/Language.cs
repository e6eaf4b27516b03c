using System.ComponentModel.DataAnnotations;

namespace GALREVAN.Dictionary.Entities;

/// <summary>
/// Language record keyed by its string Code through [Key], which also holds Locale, Name and
/// NativeName.
/// </summary>
public class Language
{
    [Key]
    public string Code { get; set; }
    public string Locale { get; set; }
    public string Name { get; set; }
    public string NativeName { get; set; }
}
