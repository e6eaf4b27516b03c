/*
 * Car brand record that keeps its model names as JSON text in Models.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.Dictionary.Entities;

public class CarBrand
{
    public Guid Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Models { get; set; }
    public int? Order { get; set; }

    /// <summary>
    /// Each get parses Models afresh, so edits to the returned list stick only once the list is
    /// assigned back.
    /// </summary>
    [NotMapped]
    public List<string> ModelLists
    {
        get => JsonListView.Read<string>(Models);
        set => Models = JsonListView.Write(value);
    }
}
