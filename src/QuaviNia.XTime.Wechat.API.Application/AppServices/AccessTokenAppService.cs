/*
 * Fetches WeChat access tokens and caches them in Redis, so that repeated callers reuse one token
 * until it expires. Both public methods follow the same path. They build a cache key and take a
 * distributed lock named from it, then read the cache. Only on a miss do they take a second lock,
 * call the WeChat token endpoint and store the serialized result with an expiry equal to the
 * lifetime WeChat returns. The app-level method keys the cache by app id alone, while the web
 * OAuth method keys it by app id and authorization code.
 */
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Wechat.API.Application.Dtos;
using QuaviNia.XTime.Wechat.API.Cache.Dtos;
using QuaviNia.XTime.Wechat.API.DistributedLock;
using QuaviNia.XTime.Wechat.API.Options;
using QuaviNia.XTime.Wechat.API.Services.HttpClients;
using Medallion.Threading;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using Volo.Abp;

namespace QuaviNia.XTime.Wechat.API.Application;

/// <summary>
/// Holds no token state itself; the injected cache and lock factory carry all state shared between
/// calls and between instances.
/// </summary>
public class AccessTokenAppService : APIAppService, IAccessTokenAppService
{
    private readonly IRedisDistributedExtension _distributedCacheExtension;
    private readonly IDistributedLockFactory _distributedLockFactory;
    private readonly ILogger<AccessTokenAppService> _logger;
    private readonly WechatOptions _wechatOptions;
    private readonly IWechatApiClientFactory _wechatApiClientFactory;

    public AccessTokenAppService(
           IRedisDistributedExtension distributedCacheExtension,
           IDistributedLockFactory distributedLockFactory,
           ILogger<AccessTokenAppService> logger,
           IOptions<WechatOptions> wechatOptions,
           IWechatApiClientFactory wechatApiClientFactory)
    {
        _distributedCacheExtension = distributedCacheExtension;
        _distributedLockFactory = distributedLockFactory;
        _logger = logger;
        _wechatOptions = wechatOptions.Value;
        _wechatApiClientFactory = wechatApiClientFactory;
    }

    ///<summary>
    /// 获取微信企业应用（自建应用）的 (小程序，工作台)AccessToken
    ///</summary>
    public async Task<WechatAccessTokenCacheItem> GetWechatAccessTokenAsync(
        string appId,
        string appSecret,
        string AESKey,
        string callBackToken,

        CancellationToken cancellationToken = default)
    {
        // The key template is filled with the app id only, so callers asking for the same app id
        // share one cached token whatever the other arguments are.
        var accessTokenCacheKey = new AppAccessTokenCacheKey(string.Format(WechatCacheKeyTemplate.GetInternalAppAccessTokenKey, appId));
        // The outer lock spans both the cache read and the possible write. Callers using the same
        // lock name therefore run one at a time, and a caller that waited finds the token just
        // stored instead of requesting a new one.
        using (await _distributedLockFactory.Create($"Wechat_{accessTokenCacheKey}").AcquireAsync().ConfigureAwait(false))
        {
            var cachedValue = await _distributedCacheExtension.GetAsync(accessTokenCacheKey.Value).ConfigureAwait(false);
            WechatAccessTokenCacheItem result;
            if (cachedValue == null)
            {
                // The inner lock is taken while the outer one is still held, so any code that
                // takes both must keep the order outer, then inner.
                using (await _distributedLockFactory.Create($"WechatHttpApi_{accessTokenCacheKey}").AcquireAsync().ConfigureAwait(false))
                {
                    // The client is built from the caller's credentials on every miss, and the
                    // secret is also set on the request itself.
                    var client = _wechatApiClientFactory.Create(appId, appSecret, AESKey, callBackToken);
                    var request = new CgibinTokenRequest();
                    request.AppSecret = appSecret;
                    // client_credential asks WeChat for an app-level token using only the app id
                    // and secret.
                    request.GrantType = "client_credential";
                    var response = await client.ExecuteCgibinTokenAsync(request).ConfigureAwait(false);

                    // A null response and a WeChat error are treated alike: the raw body is
                    // logged, an exception is thrown and nothing is cached, so the next call tries
                    // the endpoint again.
                    if (response == null || !response.IsSuccessful())
                    {
                        _logger.LogError("微信企业AccessToken-app发生错误:{result}", response?.RawText);
                        throw new UserFriendlyException("微信企业AccessToken-app发生错误");
                    }
                    else
                    {
                        result = new WechatAccessTokenCacheItem
                        {
                            AccessToken = response.AccessToken,
                            ExpiresTime = response.ExpiresInSeconds,
                            RawText = response.RawText
                        };
                        // The expiry mirrors the reported lifetime. For example, an
                        // ExpiresInSeconds of 7200 drops the entry 7200 seconds after this write,
                        // and the next call then fetches a fresh token.
                        var cacheOptions = new DistributedCacheEntryOptions
                        {
                            AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(response.ExpiresInSeconds)
                        };
                        await _distributedCacheExtension.SetAsync(accessTokenCacheKey.Value, JsonSerializer.Serialize(result), cacheOptions).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                // On a cache hit the stored JSON becomes the item written earlier; its ExpiresTime
                // is the lifetime at fetch time, not the time remaining.
                result = JsonSerializer.Deserialize<WechatAccessTokenCacheItem>(cachedValue)!;
            }

            return result;
        }
    }

    ///<summary>
    /// 获取微信网站（网页）的 AccessToken
    ///</summary>
    public async Task<WechatAccessTokenCacheItem> GetWechatOfficeAccessTokenAsync(
        string appId,
        string appSecret,
        string AESKey,
        string callBackToken,
        string code,
        CancellationToken cancellationToken = default)
    {
        // Web OAuth tokens are keyed by both app id and authorization code, so each code gets its
        // own cache entry and its own locks.
        var accessTokenCacheKey = new AppAccessTokenCacheKey(string.Format(WechatCacheKeyTemplate.GetInternalOfficeAccessTokenKey, appId, code));
        using (await _distributedLockFactory.Create($"Wechat_{accessTokenCacheKey}").AcquireAsync().ConfigureAwait(false))
        {
            var cachedValue = await _distributedCacheExtension.GetAsync(accessTokenCacheKey.Value).ConfigureAwait(false);
            WechatAccessTokenCacheItem result;
            if (cachedValue == null)
            {
                using (await _distributedLockFactory.Create($"WechatHttpApi_{accessTokenCacheKey}").AcquireAsync().ConfigureAwait(false))
                {
                    var client = _wechatApiClientFactory.Create(appId, appSecret, AESKey, callBackToken);
                    var request = new SnsOAuth2AccessTokenRequest();
                    request.AppSecret = appSecret;
                    request.Code = code;
                    // authorization_code exchanges the code from the user's web sign-in for a
                    // token.
                    request.GrantType = "authorization_code";
                    var response = await client.ExecuteSnsOAuth2AccessTokenAsync(request).ConfigureAwait(false);

                    if (response == null || !response.IsSuccessful())
                    {
                        _logger.LogError("微信企业AccessToken-app发生错误:{result}", response?.RawText);
                        throw new UserFriendlyException("微信企业AccessToken-app发生错误");
                    }
                    else
                    {
                        result = new WechatAccessTokenCacheItem
                        {
                            AccessToken = response.AccessToken,
                            ExpiresTime = response.ExpiresInSeconds,
                            RawText = response.RawText
                        };
                        var cacheOptions = new DistributedCacheEntryOptions
                        {
                            AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(response.ExpiresInSeconds)
                        };
                        await _distributedCacheExtension.SetAsync(accessTokenCacheKey.Value, JsonSerializer.Serialize(result), cacheOptions).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                result = JsonSerializer.Deserialize<WechatAccessTokenCacheItem>(cachedValue)!;
            }

            return result;
        }
    }
}
