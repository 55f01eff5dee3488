/*
 * Cache entry holding a WeChat access token, its expiry value and optional raw text.
 */
namespace QuaviNia.XTime.Wechat.API.Application.Dtos;

public class WechatAccessTokenCacheItem
{
    public string AccessToken { get; set; } = default!;

    public long ExpiresTime { get; set; }

    public string? RawText { get; set; }
}
