/*
 * Passes string reads and writes straight to IDistributedCache, which the host module backs with
 * Redis; ITransientDependency makes ABP register the class without extra setup.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.Caching.Extension;

public class RedisDistributedExtension : IRedisDistributedExtension, ITransientDependency
{
    private readonly IDistributedCache _distributedCache;

    public RedisDistributedExtension(IDistributedCache distributedCache)
    {
        _distributedCache = distributedCache;
    }

    public Task<string?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        // Yields null for a missing or expired key; values are UTF-8 encoded on write and decoded
        // on read.
        return _distributedCache.GetStringAsync(key, cancellationToken);
    }

    public Task SetAsync(string key, string value, DistributedCacheEntryOptions options)
    {
        return _distributedCache.SetStringAsync(key, value, options);
    }
}
