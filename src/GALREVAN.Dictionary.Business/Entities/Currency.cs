/*
 * Currency record keyed by its string Code, with display names, a symbol, a format and an integer
 * Rounding.
 */
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.Dictionary.Entities;

public class Currency
{
    [Key]
    public string Code { get; set; }
    public string Name { get; set; }
    public string NativeName { get; set; }
    public string Symbol { get; set; }
    public string Format { get; set; }
    public int Rounding { get; set; }
}
