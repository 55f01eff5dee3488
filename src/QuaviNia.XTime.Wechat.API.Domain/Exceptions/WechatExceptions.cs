/*
 * UserFriendlyException types for failed WeChat calls, each putting fixed Chinese text before the
 * given message to name the failed step: getting the OpenId, user info or phone number, or
 * creating a permanent or ordinary mini-program code. A null message leaves nothing after the
 * colon, because interpolating null yields an empty string.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Wechat.API.Exceptions;

public class RequestWeChatOpenIdErrorException : UserFriendlyException
{
    public RequestWeChatOpenIdErrorException(string? message) : base($"获取微信OpenId失败：{message}")
    {
    }
}

public class RequestWeChatUserInfoErrorException : UserFriendlyException
{
    public RequestWeChatUserInfoErrorException(string? message) : base($"获取微信用户信息失败：{message}")
    {
    }
}

public class RequestWeChatUserPhoneErrorException : UserFriendlyException
{
    public RequestWeChatUserPhoneErrorException(string? message) : base($"获取微信手机号失败：{message}")
    {
    }
}

public class CreateMiniProgramUnlimitQRCodeErrorException : UserFriendlyException
{
    public CreateMiniProgramUnlimitQRCodeErrorException(string? message) : base($"创建小程序永久码失败：{message}")
    {
    }
}

public class CreateMiniProgramQRCodeErrorException : UserFriendlyException
{
    public CreateMiniProgramQRCodeErrorException(string? message) : base($"创建小程序码失败：{message}")
    {
    }
}
