/*
 * Gets and sets string values by key on the distributed cache; a read may give null, and a write
 * takes expiry options.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;

namespace QuaviNia.XTime.Caching.Extension;

public interface IRedisDistributedExtension
{
    Task<string?> GetAsync(string key, CancellationToken cancellationToken = default);

    Task SetAsync(string key, string value, DistributedCacheEntryOptions options);
}
