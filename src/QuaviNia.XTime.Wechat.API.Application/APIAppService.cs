/*
 * Base class for this module's application services that sets the localization resource and
 * object-mapping context they inherit.
 */
using QuaviNia.XTime.Wechat.API.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API;

/* Inherit your application services from this class.
 */
public abstract class APIAppService : ApplicationService
{
    protected APIAppService()
    {
        LocalizationResource = typeof(APIResource);
        ObjectMapperContext = typeof(APIApplicationModule);
    }
}
