/*
 * Tests sign-in through both WeChat user actions against the shared API fixture. The first test
 * checks that a first sign-in creates a user with only the public default roles and one user code,
 * that the same code finds that user again, and that a second client records a login provider for
 * the same user. The second test checks that a known inviter code is stored as a relationship and
 * that an unknown one is refused before any user is created. The last test checks the refusals for
 * an empty code and for an empty client id.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using QuaviNia.XTime.Site.User;
using Volo.Abp.Identity;
using Xunit;

namespace QuaviNia.XTime.Wechat.API.Tests;

[Collection("api")]
public class SignInTests
{
    private readonly ApiFixture _api;

    public SignInTests(ApiFixture api)
    {
        _api = api;
    }

    [Theory]
    [InlineData("wei-chat-user")]
    [InlineData("wei-chat-official-user")]
    public async Task NewUserIsRegisteredThenFoundAgainAndInOtherClients(string action)
    {
        // Role names get a random suffix because the database is shared across the collection and
        // across both theory cases, so fixed names could collide.
        var defaultRole = new IdentityRole(Guid.NewGuid(), "member" + Guid.NewGuid()) { IsDefault = true, IsPublic = true };
        // This role is default but not public, so it tells us whether a new user receives only
        // roles that are both default and public.
        var privateRole = new IdentityRole(Guid.NewGuid(), "staff" + Guid.NewGuid()) { IsDefault = true };
        await _api.WithDbAsync(db => db.AddRange(defaultRole, privateRole));
        var clientId = await _api.NewApplicationClientAsync();
        var code = Guid.NewGuid().ToString();

        var user = await _api.GetJsonAsync($"users-public/{action}?applicationClientId={clientId}&code={code}");
        var userId = user.GetProperty("id").GetGuid();
        // The assertions use Contains and DoesNotContain rather than an exact list, because roles
        // seeded by other tests in the shared database may also be default and public.
        var roles = user.GetProperty("roles").EnumerateArray().Select(r => r.GetProperty("roleId").GetGuid()).ToList();
        Assert.Contains(defaultRole.Id, roles);
        Assert.DoesNotContain(privateRole.Id, roles);
        // Single means exactly one user code must exist for the new user, and its type must be
        // User.
        Assert.Equal(MysteryCodeType.User, _api.Query(db => db.Set<MysteryCodes>().Single(s => s.UserId == userId).Type));

        // The same client and code must return the same user id, not a second registration.
        var again = await _api.GetJsonAsync($"users-public/{action}?applicationClientId={clientId}&code={code}");
        Assert.Equal(userId, again.GetProperty("id").GetGuid());

        var otherClientId = await _api.NewApplicationClientAsync();
        // The code is reused with a new client, and the test expects the same user rather than a
        // new one.
        var elsewhere = await _api.GetJsonAsync($"users-public/{action}?applicationClientId={otherClientId}&code={code}");
        Assert.Equal(userId, elsewhere.GetProperty("id").GetGuid());
        // Both sides are sorted before comparing, so the user must have login providers for
        // exactly these two clients, in any order.
        Assert.Equal(new[] { clientId, otherClientId }.OrderBy(s => s), _api.Query(db => db.Set<UserLoginProviders>()
            .Where(s => s.UserId == userId).Select(s => s.ApplicationClientId).ToList()).OrderBy(s => s));
    }

    [Fact]
    public async Task InviterIsRecordedAndAnUnknownInviterRegistersNoOne()
    {
        var clientId = await _api.NewApplicationClientAsync();
        var inviterId = (await _api.GetJsonAsync($"users-public/wei-chat-user?applicationClientId={clientId}&code={Guid.NewGuid()}")).GetProperty("id").GetGuid();
        // The inviter's own user code, created at its sign-in, is what an invited user passes as
        // the inviter parameter.
        var inviterCode = _api.Query(db => db.Set<MysteryCodes>().Single(s => s.UserId == inviterId).Code);

        var invitedId = (await _api.GetJsonAsync($"users-public/wei-chat-user?applicationClientId={clientId}&code={Guid.NewGuid()}&inviter={inviterCode}")).GetProperty("id").GetGuid();
        Assert.Equal(inviterId, _api.Query(db => db.Set<UserRelationships>().Single(s => s.UserId == invitedId).InviterUserId));

        var usersBefore = _api.Query(db => db.Set<IdentityUser>().Count());
        // SendAsync is used here instead of GetJsonAsync because GetJsonAsync would fail the test
        // on the expected 403.
        var (status, text) = await _api.SendAsync($"users-public/wei-chat-user?applicationClientId={clientId}&code={Guid.NewGuid()}&inviter=NOBODY");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("inviter数据不存在", text);
        // An unchanged user count shows that the refused invite did not leave a half-registered
        // user behind.
        Assert.Equal(usersBefore, _api.Query(db => db.Set<IdentityUser>().Count()));
    }

    [Fact]
    public async Task EmptyCodeOrClientIsRefusedBeforeWechatIsAsked()
    {
        // An empty code is refused with 403 even though the client id is random and unknown, so
        // the code check produces the response here.
        var (status, text) = await _api.SendAsync($"users-public/wei-chat-user?applicationClientId={Guid.NewGuid()}&code=");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("Code参数值错误", text);
        (status, text) = await _api.SendAsync($"users-public/wei-chat-official-user?applicationClientId={Guid.Empty}&code=abc");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Contains("ApplicationClientId参数值错误", text);
    }
}
