using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Dictionary.Business;

public static class DictionaryBusinessServiceCollectionExtensions
{
    // The database-independent part of the dictionary: it has no service of its own to register yet.
    public static IServiceCollection RegisterDictionaryServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        return services;
    }
}
