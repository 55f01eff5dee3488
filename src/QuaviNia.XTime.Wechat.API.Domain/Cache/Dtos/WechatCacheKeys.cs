/*
 * Format templates for cache keys whose placeholders are filled by string formatting, plus record
 * wrappers that give the app access-token key and the ticket key their own types.
 */
namespace QuaviNia.XTime.Wechat.API.Cache.Dtos;

public static class WechatCacheKeyTemplate
{
    public const string GetInternalAppAccessTokenKey = "XTime:Wechat:AccessToken:{0}";

    public const string GetInternalOfficeAccessTokenKey = "XTime:Wechat:OfficeAccessToken:{0}:{1}";

    public const string GetAppTicketKey = "XTime:Wechat:Ticket:{0}";
}

public record AppAccessTokenCacheKey(string Value);

public record AppTicketCacheKey(string Value);
