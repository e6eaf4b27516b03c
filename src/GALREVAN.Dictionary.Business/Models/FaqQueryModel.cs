/*
 * Paging request for question-and-answer entries, filtering by labels, language, type, published
 * state, related ids and an explicit id list.
 */
using GALREVAN.Framework.Business;

namespace GALREVAN.Dictionary.Models;

public class FaqQueryModel : PaginationRequest
{
    public List<string> Labels { get; set; }
    public string LanguageCode { get; set; }
    public string Type { get; set; }
    public bool? IsPublished { get; set; }
    public List<Guid> RelatedObjId { get; set; }
    public List<Guid> ListId { get; set; }
}
