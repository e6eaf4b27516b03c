namespace GALREVAN.Dictionary.SystemParameters.Business;

// Registered by the Postgres registration; nothing calls a member of it yet.
public interface ISysParamRepository
{
}
