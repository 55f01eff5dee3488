/*
 * Request shapes that pass a code under an application client; only GetWeiChatUserRequestDto adds
 * an optional Inviter.
 */
using System;

namespace QuaviNia.XTime.Wechat.API.User.Public.Dtos;

public class GetOpenIdRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Code { get; set; } = default!;
}

public class GetWeiChatUserRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Code { get; set; } = default!;

    public string? Inviter { get; set; }
}

public class UserPhoneRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Code { get; set; } = default!;
}
