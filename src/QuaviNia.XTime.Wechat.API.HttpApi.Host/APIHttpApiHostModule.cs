/*
 * Configures the web host: APIDbContext on SQLite, Redis as the distributed cache, JWT bearer
 * authentication, and conventional controllers for application services; at startup it ensures the
 * database exists and then builds the request pipeline.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Wechat.API;

[DependsOn(
    typeof(APIApplicationModule),
    typeof(AbpAspNetCoreMvcModule))]
public class APIHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        // Registered under the DbContext base type, which startup resolves to run EnsureCreated.
        context.Services.AddDbContext<DbContext, APIDbContext>(options => options.UseSqlite(configuration.GetConnectionString("Default")));
        context.Services.AddStackExchangeRedisCache(options => options.Configuration = configuration["Redis:Configuration"]);
        context.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
        {
            // Keeps claim types as named in the token instead of remapping short names such as
            // sub.
            options.MapInboundClaims = false;
            // Only the signature, checked with the configured key, and the lifetime are validated.
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["AuthServer:SigningKey"]!))
            };
        });
        Configure<AbpAspNetCoreMvcOptions>(options =>
        {
            options.ConventionalControllers.Create(typeof(APIApplicationModule).Assembly);
        });
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        var app = context.GetApplicationBuilder();
        using (var scope = context.ServiceProvider.CreateScope())
        {
            // Creates the schema only when the database is missing; it applies no migrations and
            // leaves an existing database unchanged.
            scope.ServiceProvider.GetRequiredService<DbContext>().Database.EnsureCreated();
        }
        // Authorization needs both the routed endpoint and the authenticated user, so this order
        // must hold.
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
