/*
 * Builds a new WechatApiClient on each call from the given app credentials and push settings. Its
 * requests go through an HttpClient taken from the injected IHttpClientFactory.
 */
using Microsoft.Extensions.Options;
using SKIT.FlurlHttpClient.Wechat.Api;
using System.IO;
using System.Net.Http;
using QuaviNia.XTime.Wechat.API.Options;

namespace QuaviNia.XTime.Wechat.API.Services.HttpClients.Implements
{
    public class WechatApiClientFactory : IWechatApiClientFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;
        public WechatApiClientFactory(IHttpClientFactory httpClientFactory, IOptions<WechatOptions> wechatOptions) 
        {
            _httpClientFactory = httpClientFactory;
        }

        public WechatApiClient Create(string appId, string appSecret, string AESKey, string callBackToken)
        {
            var wechatApiClientOptions = new WechatApiClientOptions();
            wechatApiClientOptions.AppId = appId;
            wechatApiClientOptions.AppSecret = appSecret;
            // The AES key and callback token become the push settings, which are used for messages
            // that WeChat pushes to the callback.
            wechatApiClientOptions.PushEncodingAESKey = AESKey;
            wechatApiClientOptions.PushToken = callBackToken;
            var client = WechatApiClientBuilder.Create(wechatApiClientOptions)
                    .UseHttpClient(_httpClientFactory.CreateClient(),false)
                    .Build();
            return client;
        }
    }
}
