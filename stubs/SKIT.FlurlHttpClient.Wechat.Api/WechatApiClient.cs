// Stand-in for the SKIT WeChat API SDK (SKIT.FlurlHttpClient.Wechat.Api): sends each request to WeChat's path
// for the call, in WeChat's field names, and reads WeChat's answer (JSON, or the bytes of an image).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SKIT.FlurlHttpClient.Wechat.Api.Models;

namespace SKIT.FlurlHttpClient.Wechat.Api
{
    public class WechatApiClientOptions
    {
        public string Endpoint { get; set; } = "https://api.weixin.qq.com";

        public string AppId { get; set; } = string.Empty;

        public string AppSecret { get; set; } = string.Empty;

        public string? PushEncodingAESKey { get; set; }

        public string? PushToken { get; set; }
    }

    public class WechatApiClientBuilder
    {
        private readonly WechatApiClientOptions _options;
        private HttpClient? _httpClient;

        private WechatApiClientBuilder(WechatApiClientOptions options)
        {
            _options = options;
        }

        public static WechatApiClientBuilder Create(WechatApiClientOptions options) => new(options);

        /// <summary>
        /// The disposeClient argument is ignored in this stub; in the SDK it decides whether
        /// disposing the built client also disposes the given HttpClient.
        /// </summary>
        public WechatApiClientBuilder UseHttpClient(HttpClient httpClient, bool disposeClient = true)
        {
            _httpClient = httpClient;
            return this;
        }

        public WechatApiClient Build() => new(_options, _httpClient ?? new HttpClient());
    }

    public class WechatApiClient
    {
        private static readonly JsonSerializerOptions RequestJsonOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        private readonly HttpClient _httpClient;

        public WechatApiClient(WechatApiClientOptions options) : this(options, new HttpClient())
        {
        }

        internal WechatApiClient(WechatApiClientOptions options, HttpClient httpClient)
        {
            Options = options;
            _httpClient = httpClient;
        }

        public WechatApiClientOptions Options { get; }

        public Task<CgibinTokenResponse> ExecuteCgibinTokenAsync(CgibinTokenRequest request, CancellationToken cancellationToken = default)
            => SendAsync<CgibinTokenResponse>(HttpMethod.Get, "cgi-bin/token", request, true, cancellationToken);

        public Task<SnsOAuth2AccessTokenResponse> ExecuteSnsOAuth2AccessTokenAsync(SnsOAuth2AccessTokenRequest request, CancellationToken cancellationToken = default)
            => SendAsync<SnsOAuth2AccessTokenResponse>(HttpMethod.Get, "sns/oauth2/access_token", request, true, cancellationToken);

        public Task<SnsJsCode2SessionResponse> ExecuteSnsJsCode2SessionAsync(SnsJsCode2SessionRequest request, CancellationToken cancellationToken = default)
            => SendAsync<SnsJsCode2SessionResponse>(HttpMethod.Get, "sns/jscode2session", request, true, cancellationToken);

        public Task<CgibinTicketGetTicketResponse> ExecuteCgibinTicketGetTicketAsync(CgibinTicketGetTicketRequest request, CancellationToken cancellationToken = default)
            => SendAsync<CgibinTicketGetTicketResponse>(HttpMethod.Get, "cgi-bin/ticket/getticket", request, false, cancellationToken);

        public Task<CgibinQrcodeCreateResponse> ExecuteCgibinQrcodeCreateAsync(CgibinQrcodeCreateRequest request, CancellationToken cancellationToken = default)
            => SendAsync<CgibinQrcodeCreateResponse>(HttpMethod.Post, "cgi-bin/qrcode/create", request, false, cancellationToken);

        public Task<WxaGetWxaCodeUnlimitResponse> ExecuteWxaGetWxaCodeUnlimitAsync(WxaGetWxaCodeUnlimitRequest request, CancellationToken cancellationToken = default)
            => SendAsync<WxaGetWxaCodeUnlimitResponse>(HttpMethod.Post, "wxa/getwxacodeunlimit", request, false, cancellationToken);

        public Task<CgibinWxaappCreateWxaQrcodeResponse> ExecuteCgibinWxaappCreateWxaQrcodeAsync(CgibinWxaappCreateWxaQrcodeRequest request, CancellationToken cancellationToken = default)
            => SendAsync<CgibinWxaappCreateWxaQrcodeResponse>(HttpMethod.Post, "cgi-bin/wxaapp/createwxaqrcode", request, false, cancellationToken);

        public Task<WxaGetQrcodeResponse> ExecuteWxaGetQrcodeAsync(WxaGetQrcodeRequest request, CancellationToken cancellationToken = default)
            => SendAsync<WxaGetQrcodeResponse>(HttpMethod.Get, "wxa/get_qrcode", request, false, cancellationToken);

        public Task<CgibinUserInfoResponse> ExecuteCgibinUserInfoAsync(CgibinUserInfoRequest request, CancellationToken cancellationToken = default)
            => SendAsync<CgibinUserInfoResponse>(HttpMethod.Get, "cgi-bin/user/info", request, false, cancellationToken);

        public Task<WxaBusinessGetUserPhoneNumberResponse> ExecuteWxaBusinessGetUserPhoneNumberAsync(WxaBusinessGetUserPhoneNumberRequest request, CancellationToken cancellationToken = default)
            => SendAsync<WxaBusinessGetUserPhoneNumberResponse>(HttpMethod.Post, "wxa/business/getuserphonenumber", request, false, cancellationToken);

        private async Task<TResponse> SendAsync<TResponse>(HttpMethod method, string path, WechatApiRequest request, bool withAppCredentials, CancellationToken cancellationToken)
            where TResponse : WechatApiResponse, new()
        {
            var fields = JsonSerializer.SerializeToNode(request, request.GetType(), RequestJsonOptions)!.AsObject();
            if (withAppCredentials)
            {
                fields["appid"] = Options.AppId;
                fields["secret"] ??= Options.AppSecret;
            }
            var query = new List<string>();
            if (request.AccessToken != null)
            {
                query.Add("access_token=" + Uri.EscapeDataString(request.AccessToken));
            }
            if (method == HttpMethod.Get)
            {
                query.AddRange(fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value?.ToString() ?? string.Empty)));
            }
            using var message = new HttpRequestMessage(method, $"{Options.Endpoint}/{path}?{string.Join("&", query)}");
            if (method == HttpMethod.Post)
            {
                message.Content = new StringContent(fields.ToJsonString(), Encoding.UTF8, "application/json");
            }
            using var answer = await _httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
            var bytes = await answer.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            var mediaType = answer.Content.Headers.ContentType?.MediaType ?? string.Empty;
            var isText = mediaType.Contains("json") || mediaType.StartsWith("text");
            var response = isText && bytes.Length > 0 ? JsonSerializer.Deserialize<TResponse>(bytes) ?? new TResponse() : new TResponse();
            response.SetRaw((int)answer.StatusCode, bytes, isText ? Encoding.UTF8.GetString(bytes) : null);
            return response;
        }
    }
}
