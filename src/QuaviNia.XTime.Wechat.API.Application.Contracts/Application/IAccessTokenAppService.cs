/*
 * Contract for WeChat access tokens as cache items: one method works from app credentials alone
 * and the other also takes a code; only the first defaults AESKey and callBackToken to empty
 * strings.
 */
using System.Threading;
using System.Threading.Tasks;
using QuaviNia.XTime.Wechat.API.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.Application;

public interface IAccessTokenAppService : IApplicationService
{
    Task<WechatAccessTokenCacheItem> GetWechatAccessTokenAsync(string appId, string appSecret, string AESKey = "", string callBackToken = "", CancellationToken cancellationToken = default);

    Task<WechatAccessTokenCacheItem> GetWechatOfficeAccessTokenAsync(string appId, string appSecret, string AESKey, string callBackToken, string code, CancellationToken cancellationToken = default);
}
