/*
 * Cache entry holding a WeChat ticket, its expiry value and optional raw text.
 */
namespace QuaviNia.XTime.Wechat.API.Application.Dtos;

public class WechatTicketCacheItem
{
    public string Ticket { get; set; } = default!;

    public long ExpiresTime { get; set; }

    public string? RawText { get; set; }
}
