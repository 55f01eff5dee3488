/*
 * Contract creating an official-account QR code string for an application client.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.QRCode;

public interface IQRCodesAppService : IApplicationService
{
    Task<string> CreateUserWeChatOfficialQRCodeUnlimitAsync(Guid applicationClientId);
}
