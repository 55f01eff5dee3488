/*
 * Admin contract creating a WeChat official-account QR code, returned as a string.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Wechat.API.QRCode.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.QRCode;

public interface IQRCodesAdminAppService : IApplicationService
{
    Task<string> CreateWeChatOfficialQRCodeLimitAsync(CreateWeChatOfficialQRCodeLimitRequestDto input);
}
