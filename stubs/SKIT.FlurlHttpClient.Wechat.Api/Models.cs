// Stand-in for the request and response models of the SKIT WeChat API SDK, with WeChat's field names.
using System.Text.Json.Serialization;

namespace SKIT.FlurlHttpClient.Wechat.Api.Models
{
    public abstract class WechatApiRequest
    {
        [JsonIgnore]
        public string? AccessToken { get; set; }
    }

    public abstract class WechatApiResponse
    {
        /// <summary>
        /// The raw status starts at 0, so IsSuccessful stays false for any response whose raw
        /// values were never set through SetRaw; in the SKIT SDK, the client fills them from the
        /// HTTP reply.
        /// </summary>
        private int _rawStatus;
        private byte[] _rawBytes = System.Array.Empty<byte>();

        [JsonPropertyName("errcode")]
        public int ErrorCode { get; set; }

        [JsonPropertyName("errmsg")]
        public string? ErrorMessage { get; set; }

        [JsonIgnore]
        public string? RawText { get; private set; }

        /// <summary>
        /// Accepts any 2xx status, whereas the SKIT SDK requires exactly 200 along with errcode 0.
        /// </summary>
        public bool IsSuccessful() => _rawStatus >= 200 && _rawStatus < 300 && ErrorCode == 0;

        public int GetRawStatus() => _rawStatus;

        public byte[] GetRawBytes() => _rawBytes;

        internal void SetRaw(int status, byte[] bytes, string? text)
        {
            _rawStatus = status;
            _rawBytes = bytes;
            RawText = text;
        }
    }

    public class CgibinTokenRequest : WechatApiRequest
    {
        [JsonPropertyName("grant_type")]
        public string GrantType { get; set; } = "client_credential";

        [JsonPropertyName("secret")]
        public string? AppSecret { get; set; }
    }

    public class CgibinTokenResponse : WechatApiResponse
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; } = default!;

        [JsonPropertyName("expires_in")]
        public int ExpiresInSeconds { get; set; }
    }

    public class SnsOAuth2AccessTokenRequest : WechatApiRequest
    {
        [JsonPropertyName("grant_type")]
        public string GrantType { get; set; } = "authorization_code";

        [JsonPropertyName("secret")]
        public string? AppSecret { get; set; }

        [JsonPropertyName("code")]
        public string Code { get; set; } = default!;
    }

    /// <summary>
    /// Lacks refresh_token and scope, which the SKIT model maps, so those values are dropped here.
    /// </summary>
    public class SnsOAuth2AccessTokenResponse : CgibinTokenResponse
    {
        [JsonPropertyName("openid")]
        public string OpenId { get; set; } = default!;

        [JsonPropertyName("unionid")]
        public string? UnionId { get; set; }
    }

    public class SnsJsCode2SessionRequest : WechatApiRequest
    {
        [JsonPropertyName("grant_type")]
        public string GrantType { get; set; } = "authorization_code";

        [JsonPropertyName("js_code")]
        public string JsCode { get; set; } = default!;
    }

    public class SnsJsCode2SessionResponse : WechatApiResponse
    {
        [JsonPropertyName("openid")]
        public string OpenId { get; set; } = default!;

        [JsonPropertyName("unionid")]
        public string? UnionId { get; set; }

        [JsonPropertyName("session_key")]
        public string SessionKey { get; set; } = default!;
    }

    public class CgibinTicketGetTicketRequest : WechatApiRequest
    {
        [JsonPropertyName("type")]
        public string Type { get; set; } = "jsapi";
    }

    public class CgibinTicketGetTicketResponse : WechatApiResponse
    {
        [JsonPropertyName("ticket")]
        public string Ticket { get; set; } = default!;

        [JsonPropertyName("expires_in")]
        public int ExpiresInSeconds { get; set; }
    }

    public class CgibinQrcodeCreateRequest : WechatApiRequest
    {
        public static class Types
        {
            public class Action
            {
                public static class Types
                {
                    /// <summary>
                    /// Only scene_str is modeled; the SKIT SDK's Scene also has the numeric
                    /// scene_id.
                    /// </summary>
                    public class Scene
                    {
                        [JsonPropertyName("scene_str")]
                        public string? SceneString { get; set; }
                    }
                }

                [JsonPropertyName("scene")]
                public Types.Scene Scene { get; set; } = new();
            }
        }

        [JsonPropertyName("expire_seconds")]
        public int? ExpiresIn { get; set; }

        [JsonPropertyName("action_name")]
        public string ActionType { get; set; } = default!;

        [JsonPropertyName("action_info")]
        public Types.Action Action { get; set; } = new();
    }

    public class CgibinQrcodeCreateResponse : WechatApiResponse
    {
        [JsonPropertyName("ticket")]
        public string Ticket { get; set; } = default!;
    }

    public class WxaGetWxaCodeUnlimitRequest : WechatApiRequest
    {
        public static class Types
        {
            public class LineColor
            {
                [JsonPropertyName("r")]
                public int Red { get; set; }

                [JsonPropertyName("g")]
                public int Green { get; set; }

                [JsonPropertyName("b")]
                public int Blue { get; set; }
            }
        }

        [JsonPropertyName("scene")]
        public string Scene { get; set; } = default!;

        [JsonPropertyName("page")]
        public string? PagePath { get; set; }

        [JsonPropertyName("check_path")]
        public bool? RequireCheckPath { get; set; }

        [JsonPropertyName("env_version")]
        public string? EnvironmentVersion { get; set; }

        [JsonPropertyName("width")]
        public int? Width { get; set; }

        [JsonPropertyName("auto_color")]
        public bool? IsAutoColor { get; set; }

        [JsonPropertyName("line_color")]
        public Types.LineColor? LineColor { get; set; }

        [JsonPropertyName("is_hyaline")]
        public bool? IsHyaline { get; set; }
    }

    public class WxaGetWxaCodeUnlimitResponse : WechatApiResponse
    {
    }

    public class CgibinWxaappCreateWxaQrcodeRequest : WechatApiRequest
    {
        [JsonPropertyName("path")]
        public string Path { get; set; } = default!;

        [JsonPropertyName("width")]
        public int? Width { get; set; }
    }

    public class CgibinWxaappCreateWxaQrcodeResponse : WechatApiResponse
    {
        public byte[] ImageBytes => GetRawBytes();
    }

    public class WxaGetQrcodeRequest : WechatApiRequest
    {
        [JsonPropertyName("path")]
        public string? PagePath { get; set; }
    }

    public class WxaGetQrcodeResponse : WechatApiResponse
    {
        public byte[] ImageBytes => GetRawBytes();
    }

    public class CgibinUserInfoRequest : WechatApiRequest
    {
        [JsonPropertyName("openid")]
        public string OpenId { get; set; } = default!;
    }

    /// <summary>
    /// Keeps only four fields, while the SKIT model also maps unionid and others, which are dropped
    /// here.
    /// </summary>
    public class CgibinUserInfoResponse : WechatApiResponse
    {
        [JsonPropertyName("subscribe")]
        public int IsSubscribed { get; set; }

        [JsonPropertyName("openid")]
        public string OpenId { get; set; } = default!;

        [JsonPropertyName("language")]
        public string? Language { get; set; }

        [JsonPropertyName("subscribe_time")]
        public long SubscribeTimestamp { get; set; }
    }

    public class WxaBusinessGetUserPhoneNumberRequest : WechatApiRequest
    {
        [JsonPropertyName("code")]
        public string Code { get; set; } = default!;
    }

    public class WxaBusinessGetUserPhoneNumberResponse : WechatApiResponse
    {
        public static class Types
        {
            public class PhoneInfo
            {
                [JsonPropertyName("phoneNumber")]
                public string PhoneNumber { get; set; } = default!;

                [JsonPropertyName("purePhoneNumber")]
                public string PurePhoneNumber { get; set; } = default!;

                [JsonPropertyName("countryCode")]
                public string CountryCode { get; set; } = default!;
            }
        }

        [JsonPropertyName("phone_info")]
        public Types.PhoneInfo? PhoneInfo { get; set; }
    }
}
