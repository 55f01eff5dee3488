/*
 * Empty ABP module that makes APIDomainModule load before it.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Wechat.API;

[DependsOn(typeof(APIDomainModule))]
public class APIApplicationContractsModule : AbpModule
{
}
