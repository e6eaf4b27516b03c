/*
 * Gender entry with a code, a name and an integer Order.
 */
namespace GALREVAN.Dictionary.Entities;

public class Gender
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
