/*
 * Fetches the WeChat ticket for a registered application client and caches it in Redis until
 * WeChat says it expires. It first loads the client's stored credentials. It then gets an access
 * token through the access token service, which may itself call WeChat and cache the result. With
 * that token it follows the same sequence as the token service: lock, read, fetch on a miss and
 * store with the reported lifetime. The cache key is the application client id.
 */
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Admin.Dtos;
using QuaviNia.XTime.Wechat.API.Cache.Dtos;
using Medallion.Threading;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using Volo.Abp;
using QuaviNia.XTime.Wechat.API.Application.Dtos;
using QuaviNia.XTime.Wechat.API.DistributedLock;
using QuaviNia.XTime.Wechat.API.Services.HttpClients;

namespace QuaviNia.XTime.Wechat.API.Application;

public class TicketAppService : APIAppService, ITicketAppService
{
    private readonly IRedisDistributedExtension _distributedCacheExtension;
    private readonly IDistributedLockFactory _distributedLockFactory;
    private readonly ILogger<TicketAppService> _logger;
    private readonly IWechatApiClientFactory _wechatApiClientFactory;
    private readonly IAccessTokenAppService _accessTokenAppService;
    private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;

    public TicketAppService(
           IRedisDistributedExtension distributedCacheExtension,
           IDistributedLockFactory distributedLockFactory,
           ILogger<TicketAppService> logger,
           IWechatApiClientFactory wechatApiClientFactory,
        IAccessTokenAppService accessTokenAppService,
            IApplicationClientsAdminAppService applicationClientsAdminAppService)
    {
        _distributedCacheExtension = distributedCacheExtension;
        _distributedLockFactory = distributedLockFactory;
        _logger = logger;
        _wechatApiClientFactory = wechatApiClientFactory;
        _accessTokenAppService = accessTokenAppService;
        _applicationClientsAdminAppService = applicationClientsAdminAppService;
    }

    ///<summary>
    /// 获取微信企业应用（自建应用）的Ticket
    ///</summary>
    public async Task<WechatTicketCacheItem> GetTicketAsync(Guid applicationClientId, CancellationToken cancellationToken = default)
    {
        // The credentials come from the stored application client record, not from the caller.
        var applicationClient = await _applicationClientsAdminAppService.GetAsync(applicationClientId);

        // The access token is obtained before the ticket cache is checked, so even a ticket cache
        // hit goes through the token service and its lock.
        var accessTokenDto = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient!.AppId, applicationClient.AppSecret, applicationClient.AESKey, applicationClient.CallBackToken);

        // Keyed by the application client id rather than the app id, so two client records sharing
        // an app id keep separate tickets.
        var ticketCacheKey = new AppTicketCacheKey(string.Format(WechatCacheKeyTemplate.GetAppTicketKey, applicationClientId));
        // This is the same two-lock pattern as the token service. The outer lock serializes the
        // read and write for this key, and the inner one guards the WeChat call.
        using (await _distributedLockFactory.Create($"Wechat_{ticketCacheKey}").AcquireAsync().ConfigureAwait(false))
        {
            var cachedValue = await _distributedCacheExtension.GetAsync(ticketCacheKey.Value, cancellationToken).ConfigureAwait(false);
            WechatTicketCacheItem result;
            if (cachedValue == null)
            {
                using (await _distributedLockFactory.Create($"WechatHttpApi_Ticket_{ticketCacheKey}").AcquireAsync().ConfigureAwait(false))
                {
                    var client = _wechatApiClientFactory.Create(applicationClient.AppId, applicationClient.AppSecret,
                        applicationClient.AESKey, applicationClient.CallBackToken);
                    var request = new CgibinTicketGetTicketRequest();
                    // The ticket endpoint is authenticated only by the access token obtained
                    // above.
                    request.AccessToken = accessTokenDto.AccessToken;
                    var response = await client.ExecuteCgibinTicketGetTicketAsync(request).ConfigureAwait(false);
                    if (response != null && response.IsSuccessful())
                    {
                        result = new WechatTicketCacheItem
                        {
                            Ticket = response.Ticket!,
                            ExpiresTime = response.ExpiresInSeconds,
                            RawText = response.RawText
                        };
                        // The ticket lifetime from WeChat sets the expiry; a reported 7200 seconds
                        // drops the entry after 7200 seconds.
                        var cacheOptions = new DistributedCacheEntryOptions
                        {
                            AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(response.ExpiresInSeconds)
                        };
                        await _distributedCacheExtension.SetAsync(ticketCacheKey.Value, JsonSerializer.Serialize(result), cacheOptions).ConfigureAwait(false);
                    }
                    else
                    {
                        // On a null or failed response the raw body is logged and an exception is
                        // thrown before anything is cached, so the next call retries.
                        _logger.LogError("微信企业Ticket发生错误:{result}", response?.RawText);
                        throw new UserFriendlyException("微信企业AccessToken-app发生错误");
                    }
                }
            }
            else
            {
                // A cache hit returns the item as stored, with ExpiresTime being the full lifetime
                // from fetch time.
                result = JsonSerializer.Deserialize<WechatTicketCacheItem>(cachedValue)!;
            }

            return result;
        }
    }
}
