/*
 * Looks up a WeChat user's basic profile by OpenId on behalf of a stored application client. The
 * client's config supplies the platform AppId and secret, which are used both to get an access
 * token and to build a WeChat API client. The token and the OpenId then form the cgi-bin user info
 * request. A failed response is logged and turned into an exception, and a successful one is
 * returned as JSON without change.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Wechat.API.Application;
using QuaviNia.XTime.Wechat.API.Exceptions;
using QuaviNia.XTime.Wechat.API.Services.HttpClients;
using QuaviNia.XTime.Wechat.API.User.App.Dtos;

namespace QuaviNia.XTime.Wechat.API.User;

public class UsersAppService : APIAppService, IUsersAppService
{
    private readonly IAccessTokenAppService _accessTokenAppService;
    private readonly IWechatApiClientFactory _wechatApiClientFactory;
    private readonly ILogger<UsersAppService> _logger;
    private readonly IApplicationClientsRepository _applicationClientsRepository;
    private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;
    public UsersAppService(IAccessTokenAppService accessTokenAppService
        , IWechatApiClientFactory wechatApiClientFactory, ILogger<UsersAppService> logger
        , IApplicationClientsRepository applicationClientsRepository,
        IApplicationClientsAdminAppService applicationClientsAdminAppService)
    {
        _accessTokenAppService = accessTokenAppService;
        _wechatApiClientFactory = wechatApiClientFactory;
        _logger = logger;
        _applicationClientsRepository = applicationClientsRepository;
        _applicationClientsAdminAppService = applicationClientsAdminAppService;
    }


    /// <summary>
    /// 获取用户信息
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    /// <exception cref="DataNotExistsErrorException"></exception>
    /// <exception cref="RequestWeChatUserInfoErrorException"></exception>
    public async Task<IActionResult> GetUserInfoByOpenId(GetUserInfoByOpenIdRequestDto input)
    {
        var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
        // The config is needed below for the AppId and secret, so a missing client or config is
        // rejected before any WeChat call is made.
        if (applicationClient == null || applicationClient.Config == null)
        {
            throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
        }
        // The token and the client are built from the same four arguments, so the token belongs to
        // the app the request is sent as. If no cache item comes back, the request carries a null
        // token.
        var accessTokenCacheItem = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId,
                applicationClient.Config.PlatformAppSecret, string.Empty, string.Empty).ConfigureAwait(false);
        var client = _wechatApiClientFactory.Create(applicationClient.Config.PlatformAppId,
            applicationClient.Config.PlatformAppSecret, string.Empty, string.Empty);

        var request = new CgibinUserInfoRequest
        {
            AccessToken = accessTokenCacheItem?.AccessToken,
            OpenId = input.OpenId
        };
        var response = await client.ExecuteCgibinUserInfoAsync(request).ConfigureAwait(false);
        // The raw status, WeChat error code and message are logged for diagnosis, and only the
        // message goes into the thrown exception.
        if (!response.IsSuccessful())
        {
            _logger.LogWarning("获取用户基本信息失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。",
                response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
            throw new RequestWeChatUserInfoErrorException(response.ErrorMessage);
        }

        // The whole WeChat response object is serialized rather than mapped to a DTO.
        return new JsonResult(response);
    }
}
