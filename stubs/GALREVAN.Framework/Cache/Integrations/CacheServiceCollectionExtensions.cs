// Stand-in for the maker's GALREVAN.Framework: registers the cache once, however often it is called.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GALREVAN.Framework.Cache.Integrations;

public static class CacheServiceCollectionExtensions
{
    public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddMemoryCache();
        services.TryAddSingleton<ICacheService, MemoryCacheService>();
        return services;
    }
}
