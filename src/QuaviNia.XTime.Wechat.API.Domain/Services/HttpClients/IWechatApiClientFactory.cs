/*
 * Contract for building a WechatApiClient from an app ID, secret and two optional strings.
 */
using SKIT.FlurlHttpClient.Wechat.Api;

namespace QuaviNia.XTime.Wechat.API.Services.HttpClients;

public interface IWechatApiClientFactory
{
    WechatApiClient Create(string appId, string appSecret, string AESKey = "", string callBackToken = "");
}
