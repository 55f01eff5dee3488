/*
 * ABP module that depends on the DDD application, AutoMapper and EF Core modules. It registers
 * AutoMapper as the object mapper and loads the mapping profiles from this assembly with
 * configuration validation turned on.
 */
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Site;

[DependsOn(
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpEntityFrameworkCoreModule))]
public class SiteApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<SiteApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<SiteApplicationModule>(validate: true);
        });
    }
}
