using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using QuaviNia.XTime.Site;

namespace QuaviNia.XTime.Wechat.API;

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
        context.Services.AddAutoMapperObjectMapper<APIApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<APIApplicationModule>(validate: true);
        });
    }
}
