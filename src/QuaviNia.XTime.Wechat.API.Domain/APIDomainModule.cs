/*
 * Empty ABP module with no dependencies; APIApplicationContractsModule depends on it.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Wechat.API;

public class APIDomainModule : AbpModule
{
}
