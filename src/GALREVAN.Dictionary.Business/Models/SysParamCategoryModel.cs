/*
 * Listing shape of a system parameter, returned by ISysParamCategoryRepository.GetAllAsync,
 * without the ApplicationId or IsDeleted fields.
 */
namespace GALREVAN.Dictionary.Models;

public class SysParamCategoryModel
{
    public Guid Id { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public string Note { get; set; }
    public bool IsActive { get; set; }
    public int Order { get; set; }
}
