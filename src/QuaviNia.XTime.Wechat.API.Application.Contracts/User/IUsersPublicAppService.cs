/*
 * Contract for the public user operations: swapping a login code for a session, signing a WeChat
 * user in as an identity user in two variants, and reading a user's phone number.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Wechat.API.User.Public.Dtos;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Wechat.API.User;

public interface IUsersPublicAppService : IApplicationService
{
    Task<SnsJsCode2SessionResponse> GetOpenId(GetOpenIdRequestDto input);

    Task<IdentityUser> GetWeiChatUser(GetWeiChatUserRequestDto input);

    Task<IdentityUser> GetWeiChatOfficialUser(GetWeiChatUserRequestDto input);

    Task<WxaBusinessGetUserPhoneNumberResponse> GetUserPhone(UserPhoneRequestDto input);
}
