/*
 * Public QR code contract in which each request names its application client: the unlimited
 * mini-program code comes back as raw bytes, two calls return SDK response objects as they are,
 * and the official-account code comes back as a string.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Wechat.API.QRCode.Public.Dtos;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.QRCode;

public interface IQRCodesPublicAppService : IApplicationService
{
    Task<byte[]> CreateMiniProgramQRCodeUnlimitAsync(MiniProgramQRCodeUnlimitRequestDto input);

    Task<CgibinWxaappCreateWxaQrcodeResponse> CreateQRCode(CreateQRCodeRequestDto input);

    Task<WxaGetQrcodeResponse> GetQRCode(GetQRCodeRequestDto input);

    Task<string> CreateWeChatOfficialQRCodeUnlimitAsync(WeChatOfficialQRCodeUnlimitRequestDto input);
}
