/*
 * Names the application client and the openId whose user info is wanted.
 */
using System;

namespace QuaviNia.XTime.Wechat.API.User.App.Dtos;

public class GetUserInfoByOpenIdRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string OpenId { get; set; } = default!;
}
