// Stand-in for the maker's GALREVAN.Framework: the cache the repositories read through, kept in IMemoryCache.
using Microsoft.Extensions.Caching.Memory;

namespace GALREVAN.Framework.Cache;

public interface ICacheService
{
    Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
    void Remove(string key);
}

public class MemoryCacheService : ICacheService
{
    private readonly IMemoryCache _memoryCache;

    public MemoryCacheService(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
    {
        return await _memoryCache.GetOrCreateAsync(key, _ => factory());
    }

    public void Remove(string key)
    {
        _memoryCache.Remove(key);
    }
}
