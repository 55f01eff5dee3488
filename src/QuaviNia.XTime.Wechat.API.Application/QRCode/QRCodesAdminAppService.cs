/*
 * Creates a permanent WeChat Official Account QR code for a code string and returns the image as
 * base64. The method looks up the application client to get the platform app id and secret. It
 * fetches an access token for those credentials and asks WeChat to create a QR_LIMIT_STR_SCENE
 * code that carries the input code as its scene string. It then downloads the image through the
 * showqrcode ticket URL and converts it.
 */
using Microsoft.AspNetCore.Mvc;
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
using QuaviNia.XTime.Wechat.API.QRCode.Admin.Dtos;

namespace QuaviNia.XTime.Wechat.API.QRCode
{
    public class QRCodesAdminAppService : APIAppService, IQRCodesAdminAppService
    {
        private readonly IApplicationClientsAdminAppService _applicationClientsAdminAppService;
        private readonly IMysteryCodesAppService _mysteryCodesAppService;
        private readonly IAccessTokenAppService _accessTokenAppService;
        public QRCodesAdminAppService(IApplicationClientsAdminAppService applicationClientsAdminAppService, IMysteryCodesAppService mysteryCodesAppService, 
            IAccessTokenAppService accessTokenAppService) 
        {
            _applicationClientsAdminAppService = applicationClientsAdminAppService;
            _mysteryCodesAppService = mysteryCodesAppService;
            _accessTokenAppService = accessTokenAppService;
        }

        /// <summary>
        /// 创建公众号永久二维码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<string> CreateWeChatOfficialQRCodeLimitAsync(CreateWeChatOfficialQRCodeLimitRequestDto input)
        {
            // A null or empty code is rejected before any lookup or WeChat call, and is reported
            // as missing data for Code.
            if (string.IsNullOrEmpty(input.Code))
            {
                throw new DataNotExistsErrorException("Code");
            }
            var applicationClient = await _applicationClientsAdminAppService.GetAsync(input.ApplicationClientId).ConfigureAwait(false);
            // Both the client and its Config are required, because the app id and secret are read
            // from Config.
            if (applicationClient == null || applicationClient.Config == null)
            {
                throw new DataNotExistsErrorException("ApplicationClientId");
            }
            var options = new WechatApiClientOptions
            {
                AppId = applicationClient.Config.PlatformAppId,
                AppSecret = applicationClient.Config.PlatformAppSecret,                

            };
            var client = new WechatApiClient(options);
            // The token comes from the token service rather than from the client built above, and
            // it is set on the request explicitly.
            var accessToken = await _accessTokenAppService.GetWechatAccessTokenAsync(applicationClient.Config.PlatformAppId, applicationClient.Config.PlatformAppSecret).ConfigureAwait(false);
            var request = new CgibinQrcodeCreateRequest
            {
                AccessToken = accessToken.AccessToken,
                ActionType = "QR_LIMIT_STR_SCENE",
                Action= new CgibinQrcodeCreateRequest.Types.Action
                {
                    Scene= new CgibinQrcodeCreateRequest.Types.Action.Types.Scene
                    {
                        SceneString= input.Code
                    }
                }
            };
            var qrCodeResponse = await client.ExecuteCgibinQrcodeCreateAsync(request).ConfigureAwait(false);
            if (qrCodeResponse.IsSuccessful())
            {
                // The ticket is URL-encoded because it is placed into a query string.
                var qrCodeUrl = "https://mp.weixin.qq.com/cgi-bin/showqrcode" + "?ticket=" + UrlEncoder.Default.Encode(qrCodeResponse.Ticket);
                var qrCodeBase64 = await ImageHelper.ConvertImageToBase64(qrCodeUrl).ConfigureAwait(false);
                return qrCodeBase64;
            }

            // A failed WeChat response yields an empty string instead of an exception, so callers
            // must check for it.
            return string.Empty;
        }
    }
}
