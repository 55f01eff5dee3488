/*
 * Builds a WeChat official-account QR code that carries the current user's code as its scene
 * string, and returns the image as a Base64 string. The method first resolves the user's code. It
 * then loads the application client to get the platform app id and secret, fetches an access token
 * for that pair, and calls the QR-code creation endpoint with a string-scene action. The ticket in
 * the response is URL-encoded into an image address, which ImageHelper downloads and converts.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SKIT.FlurlHttpClient.Wechat.Api;
using SKIT.FlurlHttpClient.Wechat.Api.Models;
using System;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Exceptions;
using QuaviNia.XTime.Wechat.API.Application;
using QuaviNia.XTime.Wechat.API.Exceptions;
using QuaviNia.XTime.Wechat.API.QRCode.Public.Dtos;

namespace QuaviNia.XTime.Wechat.API.QRCode
{
    public class QRCodesAppService : APIAppService, IQRCodesAppService
    {
        private readonly IAccessTokenAppService _accessTokenAppService;
        private readonly ILogger<QRCodesAppService> _logger;
        private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;
        private readonly IMysteryCodesAppService _mysteryCodesAppService;
        public QRCodesAppService(IAccessTokenAppService accessTokenAppService, ILogger<QRCodesAppService> logger,
            IApplicationClientsAdminAppService applicationClientsAdminAppService, IMysteryCodesAppService mysteryCodesAppService) 
        {
            _accessTokenAppService = accessTokenAppService;
            _logger = logger;
            _applicationClientsAdminAppService = applicationClientsAdminAppService;
            _mysteryCodesAppService = mysteryCodesAppService;
        }

        /// <summary>
        /// 获取用户公众号二维码
        /// </summary>
        /// <param name="applicationClientId"></param>
        /// <returns></returns>
        public async Task<string> CreateUserWeChatOfficialQRCodeUnlimitAsync(Guid applicationClientId)
        {
            // The scene string comes from the signed-in user's code, so the method takes no scene
            // input, and a missing code stops the call before any WeChat request is made.
            var mysteryCode = await _mysteryCodesAppService.GetCurrentUserCodeAsync().ConfigureAwait(false);
            if( mysteryCode == null )
            {
                throw new DataNotExistsErrorException("mysterCode");
            }
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(applicationClientId).ConfigureAwait(false);
            // A client without Config cannot supply the app id and secret used below, so both
            // cases raise the same not-found error.
            if (applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("applicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret

            };
            // A new API client is built on every call from this client's credentials; the access
            // token is fetched separately and set on the request, not taken from these options.
            var client = new WechatApiClient(options);
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            // With the QR_STR_SCENE action type, SceneString rather than a numeric scene id
            // carries the user's code.
            var request = new CgibinQrcodeCreateRequest
            {
                AccessToken = accessToken.AccessToken,
                ExpiresIn = 2592000,
                ActionType = "QR_STR_SCENE",
                Action = new CgibinQrcodeCreateRequest.Types.Action
                {
                    Scene = new CgibinQrcodeCreateRequest.Types.Action.Types.Scene
                    {
                        SceneString = mysteryCode.Code
                    }
                }
            };
            var qrCodeResponse = await client.ExecuteCgibinQrcodeCreateAsync(request).ConfigureAwait(false);
            if (qrCodeResponse.IsSuccessful())
            {
                // The ticket is URL-encoded because it goes into a query string; ImageHelper
                // fetches the image at that address and returns it as Base64.
                var qrCodeUrl = "https://mp.weixin.qq.com/cgi-bin/showqrcode" + "?ticket=" + UrlEncoder.Default.Encode(qrCodeResponse.Ticket);
                var qrCodeBase64 = await ImageHelper.ConvertImageToBase64(qrCodeUrl).ConfigureAwait(false);
                return qrCodeBase64;
            }

            // A failed create call is neither thrown nor logged here, so callers get an empty
            // string and must treat it as meaning no image.
            return string.Empty;
        }
    }
}
