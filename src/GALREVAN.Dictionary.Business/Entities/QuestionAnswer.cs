/*
 * Question-and-answer entry scoped to an ApplicationId, with a type, language, published flag and
 * order. Its labels and related Guid ids are kept as JSON text and exposed as unmapped lists.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;

namespace GALREVAN.Dictionary.Entities;

public class QuestionAnswer : AuditableEntity
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    public string Type { get; set; }
    public string LanguageCode { get; set; }
    public string Question { get; set; }
    public string QuickAnswer { get; set; }
    public string Answer { get; set; }
    public string LabelsJson { get; set; }
    public string RelatedObjsJson { get; set; }
    public bool IsPublished { get; set; }
    public int Order { get; set; }
    public bool IsDeleted { get; set; }

    [NotMapped]
    public List<string> LabelsObjs
    {
        get => JsonListView.Read<string>(LabelsJson);
        set => LabelsJson = JsonListView.Write(value);
    }

    /// <summary>
    /// RelatedObjsJson must hold a JSON array of Guid strings; otherwise JsonSerializer throws when
    /// RelatedObjs is read.
    /// </summary>
    [NotMapped]
    public List<Guid> RelatedObjs
    {
        get => JsonListView.Read<Guid>(RelatedObjsJson);
        set => RelatedObjsJson = JsonListView.Write(value);
    }
}
