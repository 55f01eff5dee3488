/*
 * Builds the web app from APIHttpApiHostModule's module tree, initializes the modules, which sets
 * up the request pipeline, then runs until shutdown.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace QuaviNia.XTime.Wechat.API;

public class Program
{
    public static async Task<int> Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        await builder.AddApplicationAsync<APIHttpApiHostModule>();
        var app = builder.Build();
        await app.InitializeApplicationAsync();
        await app.RunAsync();
        return 0;
    }
}
