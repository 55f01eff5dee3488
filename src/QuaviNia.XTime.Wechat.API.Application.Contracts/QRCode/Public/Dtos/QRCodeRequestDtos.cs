/*
 * Request shapes for the public QR code calls, each naming an application client; nullable fields
 * let a caller leave an option unset.
 */
using System;
using SKIT.FlurlHttpClient.Wechat.Api.Models;

namespace QuaviNia.XTime.Wechat.API.QRCode.Public.Dtos;

public class MiniProgramQRCodeUnlimitRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Scene { get; set; } = default!;

    public string? Page { get; set; }

    public bool? CheckPath { get; set; }

    public string? EnvVersion { get; set; }

    public int? Width { get; set; }

    public bool? AutoColor { get; set; }

    /// <summary>
    /// Uses the SDK's own LineColor type, so the value can be set straight onto
    /// WxaGetWxaCodeUnlimitRequest, which serializes it as r, g and b.
    /// </summary>
    public WxaGetWxaCodeUnlimitRequest.Types.LineColor? LineColor { get; set; }

    public bool? IsHyaline { get; set; }
}

public class CreateQRCodeRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Path { get; set; } = default!;

    public int? Width { get; set; }
}

public class GetQRCodeRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string? PagePath { get; set; }
}

public class WeChatOfficialQRCodeUnlimitRequestDto
{
    public Guid ApplicationClientId { get; set; }

    public string Scene { get; set; } = default!;
}
