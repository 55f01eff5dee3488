/*
 * Declares no settings, so binding configuration to it fills nothing.
 */
namespace QuaviNia.XTime.Wechat.API.Options;

public class WechatOptions
{
}
