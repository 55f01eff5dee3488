/*
 * Test host for the WeChat API that boots the real Program through WebApplicationFactory and is
 * shared by every class in the "api" xUnit collection. As a result, one app instance and one
 * database serve all of those tests. The constructor points the connection string at a new
 * temporary database file. Helpers then seed rows and read them back, each in its own DI scope.
 * Requests go through SendAsync, which adds a signed bearer token when a user id is given, or
 * through GetJsonAsync, which also requires a 200 answer. TextOfPng pulls the text comment out of
 * a returned PNG image.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using QuaviNia.XTime.Site.Application;
using Xunit;

namespace QuaviNia.XTime.Wechat.API.Tests;

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

public class ApiFixture : WebApplicationFactory<Program>
{
    public ApiFixture()
    {
        // This sets a process-wide environment variable, which takes effect only because the host
        // is built lazily on the first use of Services or CreateClient. A random file name keeps
        // each fixture instance on an empty database.
        Environment.SetEnvironmentVariable("ConnectionStrings__Default", $"Data Source={Path.Combine(Path.GetTempPath(), $"xtime-{Guid.NewGuid():N}.db")}");
    }

    public async Task<Guid> NewApplicationClientAsync()
    {
        var id = Guid.NewGuid();
        // The app id is "wx" plus the first 16 hex digits of the id, which gives 18 characters.
        // The platform app id appends "p" to it, so both stay unique for each client.
        var appId = "wx" + id.ToString("N")[..16];
        await WithDbAsync(db => db.Add(new ApplicationClients(id)
        {
            AppId = appId,
            AppSecret = "secret",
            Config = new ApplicationClientsConfig { PlatformAppId = appId + "p", PlatformAppSecret = "secret" }
        }));
        return id;
    }

    /// <summary>
    /// Each call gets a fresh scope and DbContext, so the changes made by the action are saved in
    /// that context and do not stay tracked between calls.
    /// </summary>
    public async Task WithDbAsync(Action<DbContext> action)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DbContext>();
        action(db);
        await db.SaveChangesAsync();
    }

    public T Query<T>(Func<DbContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<DbContext>());
    }

    public async Task<(HttpStatusCode Status, string Text)> SendAsync(string url, object? body = null, Guid? userId = null)
    {
        // Any non-null body, even an empty anonymous object, turns the request into a POST.
        // Without a body it is a GET, and the url is always placed under /api/app/.
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, "/api/app/" + url);
        if (body != null)
        {
            request.Content = JsonContent.Create(body);
        }
        if (userId != null)
        {
            // The token is signed with HMAC-SHA256 using the key the app reads from
            // AuthServer:SigningKey, and its only claim is "sub" holding the user id. That is the
            // claim the current-user lookup parses.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Services.GetRequiredService<IConfiguration>()["AuthServer:SigningKey"]!));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Claims = new Dictionary<string, object> { ["sub"] = userId.Value.ToString() },
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            }));
        }
        var response = await CreateClient().SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public async Task<JsonElement> GetJsonAsync(string url, object? body = null, Guid? userId = null)
    {
        var (status, text) = await SendAsync(url, body, userId);
        // The response text becomes the failure message, so a non-200 answer shows the server's
        // error in the test output.
        Assert.True(status == HttpStatusCode.OK, text);
        return JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// Follows the PNG chunk layout: a 4-byte big-endian length, then the 4-byte type, then the
    /// data. IndexOf finds the type "tEXt" followed by the keyword "Comment" and its NUL separator.
    /// The length is read 4 bytes earlier, and the text begins 12 bytes after the type, past the
    /// type and the 8-byte keyword. For example, a chunk length of 16 gives 8 bytes of text. Latin1
    /// maps each byte to one char, so string indexes equal byte offsets.
    /// </summary>
    public static string TextOfPng(string base64)
    {
        var png = Convert.FromBase64String(base64);
        Assert.Equal("\x89PNG", Encoding.Latin1.GetString(png, 0, 4));
        var chunk = Encoding.Latin1.GetString(png).IndexOf("tEXtComment\0");
        return Encoding.UTF8.GetString(png, chunk + 12, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(chunk - 4)) - 8);
    }
}
