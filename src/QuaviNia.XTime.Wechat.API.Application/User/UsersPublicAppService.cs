/*
 * Turns WeChat login and phone-number codes into WeChat API calls and local identity users, one
 * application client at a time. Each public method first loads the application client by id and
 * uses its configured platform app id and secret, both to get an access token and to build a
 * WeChat API client. GetOpenId and GetUserPhone return the WeChat response directly.
 * GetWeiChatUser and GetWeiChatOfficialUser go on to find or register an IdentityUser, link it to
 * the client through a login-provider record, give new users a user code and, optionally, an
 * inviter relationship. Those two run as a unit of work, so their repository writes are grouped
 * with the whole call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Admin.Dtos;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using QuaviNia.XTime.Site.Common.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using QuaviNia.XTime.Site.Enum.User;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Site.User.Manager;
using QuaviNia.XTime.Wechat.API.Application;
using QuaviNia.XTime.Wechat.API.Application.Dtos;
using QuaviNia.XTime.Wechat.API.Exceptions;
using QuaviNia.XTime.Wechat.API.Services.HttpClients;
using QuaviNia.XTime.Wechat.API.User.Public.Dtos;

namespace QuaviNia.XTime.Wechat.API.User
{
    /// <summary>
    /// Application service for WeChat-facing user operations; it inherits from APIAppService, which
    /// supplies the CurrentUser, CurrentTenant and GuidGenerator members used below.
    /// </summary>
    public class UsersPublicAppService : APIAppService, IUsersPublicAppService
    {
        /// <summary>
        /// Supplies the access token for a platform app id and secret pair; GetOpenId,
        /// GetWeiChatUser and GetUserPhone pass it on the WeChat request.
        /// </summary>
        private readonly IAccessTokenAppService _accessTokenAppService;
        /// <summary>
        /// Builds a WeChat API client from a platform app id and secret; each call builds a new one
        /// from the client's config.
        /// </summary>
        private readonly IWechatApiClientFactory _wechatApiClientFactory;

        private readonly ILogger<UsersPublicAppService> _logger;

        private readonly IApplicationClientsRepository _applicationClientsRepository;
        private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;

        /// <summary>
        /// Used both to load users by id and to create newly registered users.
        /// </summary>
        private readonly IdentityUserManager _identityUserManager;
        /// <summary>
        /// Looks up login-provider records by client, OpenId and UnionId, or by UnionId alone, and
        /// builds new records; building does not save them, so the repository below is needed for
        /// that.
        /// </summary>
        private readonly UserLoginProvidersManager _userLoginProvidersManager;
        private readonly IIdentityRoleRepository _roleRepository;
        private readonly IMysteryCodesAdminAppService _mysteryCodesAdminAppService;
        private readonly UserRelationshipsManager _userRelationshipsManager;
        /// <summary>
        /// Persists records built by the manager; the calls use the autoSave flag so each insert is
        /// written at once instead of waiting for the unit of work to end.
        /// </summary>
        private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;

        /// <summary>
        /// All dependencies come from dependency injection and are only stored here; there is no
        /// other setup.
        /// </summary>
        public UsersPublicAppService(
            IAccessTokenAppService accessTokenAppService,
            IWechatApiClientFactory wechatApiClientFactory,
            ILogger<UsersPublicAppService> logger,
             IApplicationClientsRepository applicationClientsRepository,
             IApplicationClientsAdminAppService applicationClientsAdminAppService,
             IdentityUserManager identityUserManager,
             UserLoginProvidersManager userLoginProvidersManager,
             IIdentityRoleRepository roleRepository,
             IMysteryCodesAdminAppService mysteryCodesAdminAppService,
             UserRelationshipsManager userRelationshipsManager,
             IUserLoginProvidersRepository userLoginProvidersRepository
        )
        {
            _accessTokenAppService = accessTokenAppService;
            _wechatApiClientFactory = wechatApiClientFactory;
            _logger = logger;
            _applicationClientsRepository = applicationClientsRepository;
            _applicationClientsAdminAppService = applicationClientsAdminAppService;
            _identityUserManager = identityUserManager;
            _userLoginProvidersManager = userLoginProvidersManager;
            _roleRepository = roleRepository;
            _mysteryCodesAdminAppService = mysteryCodesAdminAppService;
            _userRelationshipsManager = userRelationshipsManager;
            _userLoginProvidersRepository = userLoginProvidersRepository;
        }

        /// <summary>
        /// 获取微信OpenId
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<SnsJsCode2SessionResponse> GetOpenId(GetOpenIdRequestDto input)
        {
            // An unknown client id and a client with no Config are both reported as the same
            // not-exists error on ApplicationClientId.
            ApplicationClientsDto applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);

            if (applicationClient is null || applicationClient.Config is null)
            {
                throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
            }

            // The token is fetched with the same app id and secret that build the client below, so
            // both refer to the same WeChat app.
            WechatAccessTokenCacheItem accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

            var client = _wechatApiClientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
            var request = new SnsJsCode2SessionRequest
            {
                AccessToken = accessToken.AccessToken,
                JsCode = input.Code
            };
            // Exchanges the mini-program login code for the session data; a code can only be
            // exchanged once on the WeChat side, so calling this and then GetWeiChatUser with the
            // same code will fail the second time.
            SnsJsCode2SessionResponse response = await client.ExecuteSnsJsCode2SessionAsync(request).ConfigureAwait(false);

            // IsSuccessful covers both the HTTP status and WeChat's error code; the warning logs
            // all three values before the error message is thrown to the caller.
            if (!response.IsSuccessful())
            {
                _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。", response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
                throw new RequestWeChatOpenIdErrorException(response.ErrorMessage);
            }

            // The session key is blanked before the response is returned, so it does not reach the
            // caller; OpenId, UnionId and the other fields are returned as WeChat sent them.
            response.SessionKey = string.Empty;
            return response;
        }

        /// <summary>
        /// 查找微信小程序用户Id
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<IdentityUser> GetWeiChatUser(GetWeiChatUserRequestDto input)
        {
            // These checks run before the try block, so their ParameterValueErrorException reaches
            // the caller unchanged and is not wrapped by the catch at the end.
            if (string.IsNullOrWhiteSpace(input.Code))
            {
                throw new ParameterValueErrorException(nameof(input.Code));
            }
            if (input.ApplicationClientId == Guid.Empty)
            {
                throw new ParameterValueErrorException(nameof(input.ApplicationClientId));
            }

            try
            {

                IdentityUser? iUser = null;
                // A caller who is already signed in gets their own user back at once; WeChat is
                // not called and the code is not used. If the id no longer resolves to a user, the
                // method goes on to the WeChat login path.
                if (CurrentUser.Id.HasValue)
                {
                    iUser = await _identityUserManager.GetByIdAsync(CurrentUser.Id.Value).ConfigureAwait(false);
                    if (iUser is not null)
                    {
                        return iUser;
                    }
                }

                ApplicationClientsDto applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);

                if (applicationClient is null || applicationClient.Config is null)
                {
                    throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
                }

                WechatAccessTokenCacheItem accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

                var client = _wechatApiClientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
                var request = new SnsJsCode2SessionRequest
                {
                    AccessToken = accessToken.AccessToken,
                    JsCode = input.Code
                };

                // Only the JsCode is logged, so the access token stays out of the log.
                _logger.LogInformation("请求微信接口request:" + JsonHelper.SerializeObject(new { request.JsCode }));

                SnsJsCode2SessionResponse response = await client.ExecuteSnsJsCode2SessionAsync(request).ConfigureAwait(false);

                _logger.LogInformation("请求微信接口snsJsCode2SessionResponse:" + JsonHelper.SerializeObject(new { response.ErrorCode, response.ErrorMessage, response.OpenId, response.UnionId }));
                // Only the WeChat error code is checked here, not the HTTP status that
                // IsSuccessful would also check; a zero code counts as success.
                if (response.ErrorCode != 0)
                {
                    _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。", response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
                    throw new RequestWeChatOpenIdErrorException(response.ErrorMessage);
                }

                // The lookup runs in two steps: first a record for this application client
                // matching both OpenId and UnionId, then, failing that, any record with the same
                // UnionId, which may belong to another client of the same WeChat account holder.
                UserLoginProviders? loginProvider = await _userLoginProvidersManager.SelectAsync(applicationClient.Id, response.OpenId, response.UnionId).ConfigureAwait(false);
                _logger.LogInformation("先用openId、unionId同时匹配查找loginProvider:" + JsonHelper.SerializeObject(loginProvider));
                if (loginProvider is null)
                {
                    loginProvider = await _userLoginProvidersManager.SelectAsync(response.UnionId).ConfigureAwait(false);
                    _logger.LogInformation("如果不存在，则用unionId查找其它客户端下有没有相同unionId的用户:" + JsonHelper.SerializeObject(loginProvider));
                }
                if (loginProvider is not null)
                {
                    _logger.LogInformation("获取ProviderKey");
                    // providerKey is only written to the log and is not used anywhere else.
                    string providerKey = loginProvider.Id.ToString();

                    _logger.LogInformation("获取ProviderKey" + providerKey);
                    iUser = await _identityUserManager.GetByIdAsync(loginProvider.UserId).ConfigureAwait(false);
                    _logger.LogInformation("providerKey:" + JsonHelper.SerializeObject(iUser));
                    // A login-provider record whose user cannot be loaded is treated as missing
                    // data rather than a reason to register a new user.
                    if (iUser is null || iUser.Id == Guid.Empty)
                    {
                        throw new DataNotExistsErrorException("iUser");
                    }

                    // Example: a user first registered through client A with UnionId U now logs in
                    // through client B. The first lookup (B, OpenId, U) finds nothing, the second
                    // finds A's record by U, and because A differs from B a new record for B is
                    // created and saved. The next login through B then matches in the first
                    // lookup.
                    if (loginProvider.ApplicationClientId != applicationClient.Id)
                    {
                        _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider开始");
                        loginProvider = await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.OpenId, response.UnionId, LoginProviderStatus.Normal).ConfigureAwait(false);
                        loginProvider = await _userLoginProvidersRepository.InsertAsync(loginProvider, true).ConfigureAwait(false);
                        _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider结束");
                    }
                    return iUser;
                }

                _logger.LogInformation("未有值采取默认注册");
                // Registration path: reached only when neither lookup found a record.
                Guid userId = GuidGenerator.Create();
                // User name, email local part and display name are separate random strings of
                // length 10; the email always ends in the fixed "@a.com" domain, and the user is
                // created in the current tenant, if any.
                iUser = new IdentityUser(userId, RandomHelper.RandomStr(10, true), RandomHelper.RandomStr(10, true) + "@a.com", CurrentTenant.Id);
                _logger.LogInformation("新用户iUser:" + JsonHelper.SerializeObject(iUser));
                iUser.Name = RandomHelper.RandomStr(10, true);
                // The UnionId is kept on the user as an extra property as well as on the
                // login-provider record.
                iUser.ExtraProperties.Add("UnionId", response.UnionId);
                _logger.LogInformation("添加角色");
                // Every role that is both public and default is added; if none match, the user is
                // created with no roles.
                IEnumerable<IdentityRole>? role = (await _roleRepository.GetListAsync().ConfigureAwait(false)).Where(s => s.IsPublic && s.IsDefault);
                if (role is not null && role.Any())
                {
                    role.ToList().ForEach(s => iUser.AddRole(s.Id));
                }
                _logger.LogInformation("新用户role:" + JsonHelper.SerializeObject(iUser));
                // The user has to be created before the login-provider record and user code,
                // because both of those refer to iUser.Id.
                var identityResult = await _identityUserManager.CreateAsync(iUser).ConfigureAwait(false);
                _logger.LogInformation("_identityUserManager.CreateAsync:" + JsonHelper.SerializeObject(identityResult));
                if (!identityResult.Succeeded)
                {
                    // This exception is thrown inside the try, so the caller sees it as a
                    // SystemErrorException with only its message.
                    throw new AddErrorException("iUser");
                }
                // Creates the first login-provider record for the new user, tied to this client
                // with the OpenId and UnionId from the response and Normal status.
                loginProvider = await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.OpenId, response.UnionId, LoginProviderStatus.Normal).ConfigureAwait(false);
                loginProvider = await _userLoginProvidersRepository.InsertAsync(loginProvider, true).ConfigureAwait(false);
                _logger.LogInformation("_userLoginProvidersManager.CreateAsync");

                //分配用户码
                List<MysteryCodesConfigDto> config = new List<MysteryCodesConfigDto>();

                _logger.LogInformation("开始生成用户码,userId:{UserId}", iUser.Id);
                // Every new user gets one code of type User with an empty config list and an
                // expiration date of DateTime.MaxValue, the latest date a DateTime can hold.
                MysteryCodesCreateResponseDto userCodes = await _mysteryCodesAdminAppService.InsertAsync(new MysteryCodesCreateDto()
                {
                    ExpirationDate = DateTime.MaxValue,
                    Config = config,
                    Type = MysteryCodeType.User,
                    UserId = iUser.Id
                }).ConfigureAwait(false);

                _logger.LogInformation("userCodes:" + JsonHelper.SerializeObject(userCodes));

                //邀请关系

                if (!string.IsNullOrEmpty(input.Inviter))
                {
                    // The inviter relationship is made only for newly registered users and only
                    // when Inviter is not null or empty; a whitespace-only value still gets this
                    // far.
                    _logger.LogInformation("邀请关系start:" + input.Inviter);
                    var ships = await _userRelationshipsManager.CreateAsync(iUser.Id, input.Inviter, UserRelationshipStatus.Normal).ConfigureAwait(false);
                    _logger.LogInformation("邀请关系end:" + JsonHelper.SerializeObject(ships));
                }


                // Returns the new user; under UnitOfWork the user, login-provider record, user
                // code and relationship writes belong to the same unit of work as the rest of the
                // call.
                return iUser;
            }
            catch (Exception ex)
            {
                // Every exception raised inside the try, including the not-exists, WeChat and add
                // errors thrown above, is replaced by a SystemErrorException carrying only the
                // original message; the original type and stack trace are not kept.
                throw new SystemErrorException(ex.Message);
            }
        }

        /// <summary>
        /// 查找微信服务器公众号用户Id
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<IdentityUser> GetWeiChatOfficialUser(GetWeiChatUserRequestDto input)
        {
            // As in GetWeiChatUser, these validation errors are thrown before the try and so are
            // not wrapped.
            if (string.IsNullOrWhiteSpace(input.Code))
            {
                throw new ParameterValueErrorException(nameof(input.Code));
            }
            if (input.ApplicationClientId == Guid.Empty)
            {
                throw new ParameterValueErrorException(nameof(input.ApplicationClientId));
            }

            try
            {

                IdentityUser? iUser = null;
                // A signed-in caller with an existing user is returned right away, before any
                // WeChat call.
                if (CurrentUser.Id.HasValue)
                {
                    iUser = await _identityUserManager.GetByIdAsync(CurrentUser.Id.Value).ConfigureAwait(false);
                    if (iUser is not null)
                    {
                        return iUser;
                    }
                }

                ApplicationClientsDto applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);

                if (applicationClient is null || applicationClient.Config is null)
                {
                    throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
                }

                // Unlike the mini-program path, no access token is fetched first; the request
                // carries only the OAuth code, and the client built from the app id and secret
                // makes the OAuth access-token call.
                var client = _wechatApiClientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
                var request = new SnsOAuth2AccessTokenRequest
                {
                    Code = input.Code
                };

                _logger.LogInformation("请求微信接口request:" + JsonHelper.SerializeObject(request));

                // Exchanges the official-account OAuth code for a response that carries the OpenId
                // and UnionId used below.
                SnsOAuth2AccessTokenResponse response = await client.ExecuteSnsOAuth2AccessTokenAsync(request).ConfigureAwait(false);

                _logger.LogInformation("请求微信接口snsJsCode2SessionResponse:" + JsonHelper.SerializeObject(new { response.ErrorCode, response.ErrorMessage, response.OpenId, response.UnionId }));
                // As in the mini-program path, only a non-zero WeChat error code counts as
                // failure.
                if (response.ErrorCode != 0)
                {
                    _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。", response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
                    throw new RequestWeChatOpenIdErrorException(response.ErrorMessage);
                }
                _logger.LogInformation("微信接口请求结束");

                _logger.LogInformation("获取微信用户信息请求开始");

                _logger.LogInformation("获取微信用户信息请求结束");

                // Same two-step lookup as GetWeiChatUser: first an exact match for this client,
                // then any record with the same UnionId.
                UserLoginProviders? loginProvider = await _userLoginProvidersManager.SelectAsync(applicationClient.Id, response.OpenId, response.UnionId).ConfigureAwait(false);
                _logger.LogInformation("先用openId、unionId同时匹配查找loginProvider:" + JsonHelper.SerializeObject(loginProvider));
                if (loginProvider is null)
                {
                    loginProvider = await _userLoginProvidersManager.SelectAsync(response.UnionId).ConfigureAwait(false);
                    _logger.LogInformation("如果不存在，则用unionId查找其它客户端下有没有相同unionId的用户:" + JsonHelper.SerializeObject(loginProvider));
                }
                if (loginProvider is not null)
                {
                    _logger.LogInformation("获取ProviderKey");
                    string providerKey = loginProvider.Id.ToString();

                    _logger.LogInformation("获取ProviderKey" + providerKey);
                    iUser = await _identityUserManager.GetByIdAsync(loginProvider.UserId).ConfigureAwait(false);
                    _logger.LogInformation("providerKey:" + JsonHelper.SerializeObject(iUser));
                    if (iUser is null || iUser.Id == Guid.Empty)
                    {
                        throw new DataNotExistsErrorException("iUser");
                    }

                    // A match found only through another client's record gets a new record for
                    // this client, so the next login matches on the first lookup.
                    if (loginProvider.ApplicationClientId != applicationClient.Id)
                    {
                        _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider开始");
                        loginProvider = await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.OpenId, response.UnionId, LoginProviderStatus.Normal).ConfigureAwait(false);
                        loginProvider = await _userLoginProvidersRepository.InsertAsync(loginProvider, true).ConfigureAwait(false);
                        _logger.LogInformation("判断如果只是通过unionId找到的用户，则需要在当前application中增加一个loginProvider结束");
                    }
                    return iUser;
                }

                _logger.LogInformation("未有值采取默认注册");
                // Registration path for official-account users, the same as in GetWeiChatUser.
                Guid userId = GuidGenerator.Create();
                iUser = new IdentityUser(userId, RandomHelper.RandomStr(10, true), RandomHelper.RandomStr(10, true) + "@a.com", CurrentTenant.Id);
                _logger.LogInformation("新用户iUser:" + JsonHelper.SerializeObject(iUser));
                iUser.Name = RandomHelper.RandomStr(10, true);
                iUser.ExtraProperties.Add("UnionId", response.UnionId);
                _logger.LogInformation("添加角色");
                // Adds the same set of roles as the mini-program path: every role that is both
                // public and default, or none at all.
                IEnumerable<IdentityRole>? role = (await _roleRepository.GetListAsync().ConfigureAwait(false)).Where(s => s.IsPublic && s.IsDefault);
                if (role is not null && role.Any())
                {
                    role.ToList().ForEach(s => iUser.AddRole(s.Id));
                }
                _logger.LogInformation("新用户role:" + JsonHelper.SerializeObject(iUser));
                var identityResult = await _identityUserManager.CreateAsync(iUser).ConfigureAwait(false);
                _logger.LogInformation("_identityUserManager.CreateAsync:" + JsonHelper.SerializeObject(identityResult));
                // A failed IdentityResult becomes AddErrorException, which the catch below then
                // wraps as SystemErrorException.
                if (!identityResult.Succeeded)
                {
                    throw new AddErrorException("iUser");
                }
                // The login-provider record is saved at once through the repository with autoSave,
                // after the user exists.
                loginProvider = await _userLoginProvidersManager.CreateAsync(iUser.Id, applicationClient.Id, response.OpenId, response.UnionId, LoginProviderStatus.Normal).ConfigureAwait(false);
                loginProvider = await _userLoginProvidersRepository.InsertAsync(loginProvider, true).ConfigureAwait(false);
                _logger.LogInformation("_userLoginProvidersManager.CreateAsync");

                //分配用户码
                List<MysteryCodesConfigDto> config = new List<MysteryCodesConfigDto>();
                _logger.LogInformation("开始生成用户码,userId:{UserId}", iUser.Id);
                // Same user-code creation as the mini-program path: type User, empty config and a
                // DateTime.MaxValue expiration.
                MysteryCodesCreateResponseDto userCodes = await _mysteryCodesAdminAppService.InsertAsync(new MysteryCodesCreateDto()
                {
                    ExpirationDate = DateTime.MaxValue,
                    Config = config,
                    Type = MysteryCodeType.User,
                    UserId = iUser.Id
                }).ConfigureAwait(false);
                _logger.LogInformation("userCodes:" + JsonHelper.SerializeObject(userCodes));

                //邀请关系

                if (!string.IsNullOrEmpty(input.Inviter))
                {
                    // Only reached for new users with a non-empty Inviter.
                    _logger.LogInformation("邀请关系start:" + input.Inviter);
                    var ships = await _userRelationshipsManager.CreateAsync(iUser.Id, input.Inviter, UserRelationshipStatus.Normal).ConfigureAwait(false);
                    _logger.LogInformation("邀请关系end:" + JsonHelper.SerializeObject(ships));
                }
                return iUser;
            }
            catch (Exception ex)
            {
                // Every failure inside the try is rethrown as SystemErrorException with only the
                // original message.
                throw new SystemErrorException(ex.Message);
            }
        }

        /// <summary>
        /// 获取微信手机号
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<WxaBusinessGetUserPhoneNumberResponse> GetUserPhone(UserPhoneRequestDto input)
        {
            // Unlike the user-lookup methods, this has no input checks and no try/catch, so any
            // exception from the services below reaches the caller unchanged.
            ApplicationClientsDto applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);

            if (applicationClient is null || applicationClient.Config is null)
            {
                throw new DataNotExistsErrorException(nameof(input.ApplicationClientId));
            }

            // A token for this client's app is required because the phone-number request is sent
            // with it.
            WechatAccessTokenCacheItem accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);

            var client = _wechatApiClientFactory.Create(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret);
            var request = new WxaBusinessGetUserPhoneNumberRequest
            {
                AccessToken = accessToken.AccessToken,
                Code = input.Code
            };
            // Exchanges the phone-number code from the mini-program for the user's phone details.
            WxaBusinessGetUserPhoneNumberResponse response = await client.ExecuteWxaBusinessGetUserPhoneNumberAsync(request).ConfigureAwait(false);

            // On failure the HTTP status, error code and message are logged, and the message is
            // thrown as RequestWeChatUserPhoneErrorException.
            if (!response.IsSuccessful())
            {
                _logger.LogWarning("获取用户OpenId失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。", response.GetRawStatus(), response.ErrorCode, response.ErrorMessage);
                throw new RequestWeChatUserPhoneErrorException(response.ErrorMessage);
            }

            // Unlike GetOpenId, no fields are cleared, so the full WeChat response goes back to
            // the caller.
            return response;
        }
    }
}
