using GALREVAN.Dictionary.SystemParameters.Business;

namespace GALREVAN.Dictionary.BusinessPostgres.Implementations.SystemParameters
{
    // Registered beside the category repository; nothing calls a member of it yet.
    public class PostgresSysParamRepository : ISysParamRepository
    {
    }
}
