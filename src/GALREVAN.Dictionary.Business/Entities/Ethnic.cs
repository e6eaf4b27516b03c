/*
 * Ethnic group record with a name, an other name and an integer Order.
 */
namespace GALREVAN.Dictionary.Entities;

public class Ethnic
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string OtherName { get; set; }
    public int Order { get; set; }
}
