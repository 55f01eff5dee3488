using AutoMapper;

namespace QuaviNia.XTime.Wechat.API;

public class APIApplicationAutoMapperProfile : Profile
{
    public APIApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */
    }
}
