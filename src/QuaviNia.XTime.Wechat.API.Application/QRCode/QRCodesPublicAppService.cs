/*
 * Exposes four operations that generate WeChat mini-program codes and official-account QR codes
 * for a given application client. Each method follows the same sequence: load the application
 * client by id, reject it if it or its Config is missing, build a WechatApiClient from the
 * platform app id and secret, fetch an access token for the same pair, then run one API request.
 * On an unsuccessful response, the three mini-program methods log a warning and throw, while the
 * official-account method returns an empty string. Results are raw image bytes, the SDK response
 * object or a Base64 image string.
 */
using Microsoft.Extensions.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Wechat.API.Application;
using QuaviNia.XTime.Wechat.API.Exceptions;
using QuaviNia.XTime.Wechat.API.QRCode.Public.Dtos;

namespace QuaviNia.XTime.Wechat.API.QRCode
{
    public class QRCodesPublicAppService : APIAppService, IQRCodesPublicAppService
    {
        private readonly IAccessTokenAppService _accessTokenAppService;
        private readonly ILogger<QRCodesPublicAppService> _logger;
        private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;
        public QRCodesPublicAppService(IAccessTokenAppService accessTokenAppService, ILogger<QRCodesPublicAppService> logger,
            IApplicationClientsAdminAppService applicationClientsAdminAppService) 
        {
            _accessTokenAppService = accessTokenAppService;
            _logger = logger;
            _applicationClientsAdminAppService = applicationClientsAdminAppService;
        }

        /// <summary>
        /// 创建小程序永久
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<byte[]> CreateMiniProgramQRCodeUnlimitAsync( MiniProgramQRCodeUnlimitRequestDto input)
        {
            // Looks up the client named in the DTO; every later credential comes from this record,
            // not from the caller.
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
            // Config holds the platform credentials needed for both the client and the token, so a
            // missing Config is treated the same as a missing client.
            if(applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("ApplicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret,

            };
            var client = new WechatApiClient(options);
            // The token is requested for the same app id and secret that configure the client, so
            // the token and the client belong to the same platform app.
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            // Each request option is copied from the DTO unchanged; no defaults or checks are
            // applied here, so values such as Width, LineColor and EnvVersion reach WeChat exactly
            // as sent.
            var request = new WxaGetWxaCodeUnlimitRequest
            {
                Scene= input.Scene,
                AccessToken = accessToken.AccessToken,
                PagePath = input.Page,
                IsHyaline=input.IsHyaline,
                EnvironmentVersion= input.EnvVersion,
                IsAutoColor = input.AutoColor,
                LineColor = input.LineColor,
                RequireCheckPath = input.CheckPath,
                Width = input.Width
            };
            var result = await client.ExecuteWxaGetWxaCodeUnlimitAsync(request).ConfigureAwait(false);
            // On failure, the raw status, error code and message are logged before throwing; the
            // caller sees only the exception, which carries the error message.
            if(!result.IsSuccessful()) 
            {
                this._logger.LogWarning("获取永久二维码失败（状态码：{0}，错误代码：{1}，错误描述：{2}）。", result.GetRawStatus(), result.ErrorCode, result.ErrorMessage);
                throw new CreateMiniProgramUnlimitQRCodeErrorException(result.ErrorMessage);
            }
            // On success the response body is the image itself, so the raw bytes are returned
            // instead of a parsed model.
            var response = result.GetRawBytes();
            return response;
        }

        /// <summary>
        /// 创建小程序码（永久）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<CgibinWxaappCreateWxaQrcodeResponse> CreateQRCode(CreateQRCodeRequestDto input)
        {
            // Unlike the unlimited variant, this returns the whole SDK response, and its request
            // carries only the path and width.
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
            if (applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("ApplicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret
                
            };
            // Here the token is fetched before the client is created; neither step uses the
            // other's result, so the order differs from the other methods.
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            var client = new WechatApiClient(options);
            var request = new CgibinWxaappCreateWxaQrcodeRequest
            {
                AccessToken = accessToken.AccessToken,
                Path = input.Path,
                Width = input.Width
            };
            var result = await client.ExecuteCgibinWxaappCreateWxaQrcodeAsync(request).ConfigureAwait(false);
            if (!result.IsSuccessful())
            {
                this._logger.LogWarning("获取小程序二维码（状态码：{0}，错误代码：{1}，错误描述：{2}）。", result.GetRawStatus(), result.ErrorCode, result.ErrorMessage);
                // GetQRCode throws this same exception type, so callers cannot tell these two
                // failures apart by type alone.
                throw new CreateMiniProgramQRCodeErrorException(result.ErrorMessage);
            }
            return result;
        }

        /// <summary>
        /// 获取小程序码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<WxaGetQrcodeResponse> GetQRCode(GetQRCodeRequestDto input)
        {
            // Requests a code for PagePath only and returns the SDK response; failures are logged
            // and raised as CreateMiniProgramQRCodeErrorException.
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
            if (applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("ApplicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret,

            };
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            var client = new WechatApiClient(options);
            var request = new WxaGetQrcodeRequest
            {
                AccessToken = accessToken.AccessToken,
                PagePath = input.PagePath
            };
            var result = await client.ExecuteWxaGetQrcodeAsync(request).ConfigureAwait(false);
            if (!result.IsSuccessful())
            {
                this._logger.LogWarning("获取小程序码（状态码：{0}，错误代码：{1}，错误描述：{2}）。",result.GetRawStatus(), result.ErrorCode, result.ErrorMessage);
                throw new CreateMiniProgramQRCodeErrorException(result.ErrorMessage);
            }
            return result;
        }
        /// <summary>
        /// 生成微信公众平台二维码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<string> CreateWeChatOfficialQRCodeUnlimitAsync(WeChatOfficialQRCodeUnlimitRequestDto input)
        {
            // Follows the same flow as the user-specific official-account method, except that the
            // scene string comes from input.Scene instead of the current user's code.
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
            if (applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("ApplicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret

            };
            var client = new WechatApiClient(options);
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            // The action type and ExpiresIn are fixed here, so callers control only the scene
            // string.
            var request = new CgibinQrcodeCreateRequest
            {
                AccessToken = accessToken.AccessToken,
                ExpiresIn = 2592000,
                ActionType = "QR_STR_SCENE",
                Action = new CgibinQrcodeCreateRequest.Types.Action
                {
                    Scene = new CgibinQrcodeCreateRequest.Types.Action.Types.Scene
                    {
                        SceneString = input.Scene
                    }
                }                 
            };
            var qrCodeResponse = await client.ExecuteCgibinQrcodeCreateAsync(request).ConfigureAwait(false);
            // Only a successful response produces an image: the ticket is URL-encoded into the
            // query string, and the downloaded image is returned as Base64.
            if (qrCodeResponse.IsSuccessful())
            {
                var qrCodeUrl = "https://mp.weixin.qq.com/cgi-bin/showqrcode" + "?ticket=" + UrlEncoder.Default.Encode(qrCodeResponse.Ticket);
                var qrCodeBase64 = await ImageHelper.ConvertImageToBase64(qrCodeUrl).ConfigureAwait(false);
                return qrCodeBase64;
            }
            
            // Unlike the three mini-program methods, an unsuccessful response here is neither
            // logged nor thrown; an empty string signals that no image was produced.
            return string.Empty;
        }
    }
}
