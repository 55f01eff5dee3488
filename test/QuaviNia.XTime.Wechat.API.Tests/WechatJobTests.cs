/*
 * Tests the remaining WeChat endpoints through the shared API fixture. These cover caching of app
 * access tokens and separate web tokens per code, ticket issuing, and QR codes and mini-program
 * codes whose PNG text comment must echo the requested scene, code or path. They also cover
 * reading a profile, session and phone number, the sample endpoint with and without a token, and
 * the 403 answers carrying the error text. Several assertions pin the shape of what the app
 * returns for WeChat data, such as an openid starting with "o" and an empty session_key.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common;
using Xunit;

namespace QuaviNia.XTime.Wechat.API.Tests;

[Collection("api")]
public class WechatJobTests
{
    private readonly ApiFixture _api;

    public WechatJobTests(ApiFixture api)
    {
        _api = api;
    }

    [Fact]
    public async Task AccessTokenIsFetchedOnceThenTakenFromTheCache()
    {
        // A fresh app id keeps tokens cached by other tests from answering, while the two requests
        // below share one cache entry.
        var appId = "wx" + Guid.NewGuid().ToString("N");
        var first = await _api.GetJsonAsync($"access-token/wechat-access-token?appId={appId}&appSecret=secret");
        var second = await _api.GetJsonAsync($"access-token/wechat-access-token?appId={appId}&appSecret=secret");
        Assert.NotEmpty(first.GetProperty("accessToken").GetString()!);
        // Equal tokens on the second call show that the cached value was used rather than a new
        // one being fetched.
        Assert.Equal(first.GetProperty("accessToken").GetString(), second.GetProperty("accessToken").GetString());
        // Appending "x" makes a different app id and so a separate cache entry, which must yield a
        // different token.
        var other = await _api.GetJsonAsync($"access-token/wechat-access-token?appId={appId}x&appSecret=secret");
        Assert.NotEqual(first.GetProperty("accessToken").GetString(), other.GetProperty("accessToken").GetString());
    }

    [Fact]
    public async Task WebAccessTokenIsIssuedForACodeApartFromTheAppToken()
    {
        var appId = "wx" + Guid.NewGuid().ToString("N");
        var appToken = await _api.GetJsonAsync($"access-token/wechat-access-token?appId={appId}&appSecret=secret");
        // The office token is tied to the code: it differs from the app token for the same app id
        // and differs again for another code.
        var token = await _api.GetJsonAsync($"access-token/wechat-office-access-token?appId={appId}&appSecret=secret&code=web-code");
        Assert.NotEqual(appToken.GetProperty("accessToken").GetString(), token.GetProperty("accessToken").GetString());
        // rawText must keep the raw WeChat answer, including its openid field.
        Assert.Contains("\"openid\"", token.GetProperty("rawText").GetString());
        var other = await _api.GetJsonAsync($"access-token/wechat-office-access-token?appId={appId}&appSecret=secret&code=other-code");
        Assert.NotEqual(token.GetProperty("accessToken").GetString(), other.GetProperty("accessToken").GetString());
    }

    [Fact]
    public async Task TicketIsIssuedForAnApplicationClient()
    {
        var ticket = await _api.GetJsonAsync($"ticket/ticket?applicationClientId={await _api.NewApplicationClientAsync()}");
        Assert.NotEmpty(ticket.GetProperty("ticket").GetString()!);
    }

    [Fact]
    public async Task OfficialQRCodesShowTheirScene()
    {
        var clientId = await _api.NewApplicationClientAsync();
        // The permanent QR code's response body is the base64 PNG itself, so the text goes
        // straight to TextOfPng. The status is not checked here.
        var (_, permanent) = await _api.SendAsync("qr-codes-admin/we-chat-official-qr-code-limit", new { applicationClientId = clientId, code = "INVITE42" });
        Assert.Equal("INVITE42", ApiFixture.TextOfPng(permanent));
        // The temporary code is posted to the public endpoint with a scene instead of a code, and
        // it must embed that scene.
        var (_, temporary) = await _api.SendAsync("qr-codes-public/we-chat-official-qr-code-unlimit", new { applicationClientId = clientId, scene = "scene-7" });
        Assert.Equal("scene-7", ApiFixture.TextOfPng(temporary));
    }

    [Fact]
    public async Task SignedInUserGetsTheQRCodeOfTheirUserCode()
    {
        var clientId = await _api.NewApplicationClientAsync();
        var userId = (await _api.GetJsonAsync($"users-public/wei-chat-user?applicationClientId={clientId}&code={Guid.NewGuid()}")).GetProperty("id").GetGuid();
        // An empty object forces a POST, and userId adds a signed token for the user just
        // registered.
        var (status, text) = await _api.SendAsync($"qr-codes/user-we-chat-official-qr-code-unlimit?applicationClientId={clientId}", new { }, userId);
        Assert.Equal(HttpStatusCode.OK, status);
        // The PNG must carry that user's stored user code, looked up in the database and not taken
        // from the response.
        Assert.Equal(_api.Query(db => db.Set<MysteryCodes>().Single(s => s.UserId == userId).Code), ApiFixture.TextOfPng(text));
        var (anonymous, _) = await _api.SendAsync($"qr-codes/user-we-chat-official-qr-code-unlimit?applicationClientId={clientId}", new { });
        // Without a token this endpoint answers 403, not the 401 that the sample endpoint gives at
        // the end of this class.
        Assert.Equal(HttpStatusCode.Forbidden, anonymous);
    }

    [Fact]
    public async Task MiniProgramCodesHoldTheirImage()
    {
        var clientId = await _api.NewApplicationClientAsync();
        // The mini-program code comes back as a JSON string holding the base64 PNG, hence
        // GetString on the root element.
        var unlimited = await _api.GetJsonAsync("qr-codes-public/mini-program-qr-code-unlimit", new { applicationClientId = clientId, scene = "id=5", page = "pages/index" });
        Assert.Equal("id=5", ApiFixture.TextOfPng(unlimited.GetString()!));
        var qrCode = await _api.GetJsonAsync("qr-codes-public/qr-code", new { applicationClientId = clientId, path = "pages/home" });
        Assert.Equal("pages/home", ApiFixture.TextOfPng(qrCode.GetProperty("imageBytes").GetString()!));
        // The same qr-code route also answers a GET that passes the path as pagePath, and it
        // returns the same imageBytes shape as the POST.
        var byPath = await _api.GetJsonAsync($"qr-codes-public/qr-code?applicationClientId={clientId}&pagePath=pages/me");
        Assert.Equal("pages/me", ApiFixture.TextOfPng(byPath.GetProperty("imageBytes").GetString()!));
    }

    [Fact]
    public async Task ProfileOpenIdAndPhoneNumberAreRead()
    {
        var clientId = await _api.NewApplicationClientAsync();
        var profile = await _api.GetJsonAsync($"users/user-info-by-open-id?applicationClientId={clientId}&openId=o-reader");
        Assert.Equal("o-reader", profile.GetProperty("openid").GetString());
        var session = await _api.GetJsonAsync($"users-public/open-id?applicationClientId={clientId}&code=js-code");
        Assert.StartsWith("o", session.GetProperty("openid").GetString());
        Assert.StartsWith("u", session.GetProperty("unionid").GetString());
        // session_key is expected to be present but empty.
        Assert.Empty(session.GetProperty("session_key").GetString()!);
        var phone = await _api.GetJsonAsync($"users-public/user-phone?applicationClientId={clientId}&code=phone-code");
        // The pure phone number must be 11 digits starting with 1, for example 13800000000.
        Assert.Matches("^1[0-9]{10}$", phone.GetProperty("phone_info").GetProperty("purePhoneNumber").GetString());
    }

    [Fact]
    public async Task SampleAnswersAndItsSignedInFormNeedsAToken()
    {
        Assert.Equal(42, (await _api.GetJsonAsync("sample")).GetProperty("value").GetInt32());
        Assert.Equal(42, (await _api.GetJsonAsync("sample/authorized", userId: Guid.NewGuid())).GetProperty("value").GetInt32());
        // Without userId no token is sent, so the authorized sample must answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.SendAsync("sample/authorized")).Status);
    }

    [Fact]
    public async Task UnknownClientsAndWechatErrorsAnswer403WithTheirMessage()
    {
        // A well-formed but unknown client id gives 403 with the not-found message, which differs
        // from the bad-value message for Guid.Empty.
        var (status, text) = await _api.SendAsync($"users-public/open-id?applicationClientId={Guid.NewGuid()}&code=x");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("ApplicationClientId数据不存在", text);
        var clientId = await _api.NewApplicationClientAsync();
        (status, text) = await _api.SendAsync("qr-codes-public/mini-program-qr-code-unlimit", new { applicationClientId = clientId, scene = new string('s', 33) });
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("invalid length for scene", text);
        (status, text) = await _api.SendAsync($"users/user-info-by-open-id?applicationClientId={clientId}&openId=");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("invalid openid", text);
    }
}
