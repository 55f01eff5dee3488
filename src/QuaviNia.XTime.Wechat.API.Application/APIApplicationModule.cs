/*
 * Registers the application layer as an ABP module: it declares which modules must be loaded
 * first, then adds HTTP client support, the distributed lock and WeChat client factories as
 * singletons, and AutoMapper object mapping.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using QuaviNia.XTime.Site;
using QuaviNia.XTime.Wechat.API.DistributedLock;
using QuaviNia.XTime.Wechat.API.DistributedLock.Implements;
using QuaviNia.XTime.Wechat.API.Services.HttpClients;
using QuaviNia.XTime.Wechat.API.Services.HttpClients.Implements;

namespace QuaviNia.XTime.Wechat.API;

/// <summary>
/// ABP loads and configures each listed module before this one.
/// </summary>
[DependsOn(
    typeof(APIDomainModule),
    typeof(APIApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(SiteApplicationModule))]
public class APIApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddHttpClient();
        context.Services.AddSingleton<IDistributedLockFactory, DistributedLockFactory>();
        context.Services.AddSingleton<IWechatApiClientFactory, WechatApiClientFactory>();
        context.Services.AddAutoMapperObjectMapper<APIApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate set, the maps in this assembly are checked, so an incomplete map
            // raises an error instead of leaving members unset.
            options.AddMaps<APIApplicationModule>(validate: true);
        });
    }
}
