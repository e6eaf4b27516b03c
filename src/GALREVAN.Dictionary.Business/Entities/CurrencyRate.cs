/*
 * Rate pairing a base currency code with an exchange currency code, with an optional Date, a note
 * and a Guid Id.
 */
namespace GALREVAN.Dictionary.Entities;

public class CurrencyRate
{
    public Guid Id { get; set; }
    public string BaseCode { get; set; }
    public string ExchangeCode { get; set; }
    public decimal Rate { get; set; }
    public DateTime? Date { get; set; }
    public string Note { get; set; }
}
