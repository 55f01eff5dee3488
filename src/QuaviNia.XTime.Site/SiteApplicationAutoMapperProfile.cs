/*
 * Registers the maps that ABP's ObjectMapper uses here, each copying same-named properties; the
 * config map lets ApplicationClients carry its nested Config, and MysteryCodes maps to both DTOs.
 */
using AutoMapper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Application.Admin.Dtos;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using QuaviNia.XTime.Site.Common.Dtos;

namespace QuaviNia.XTime.Site;

public class SiteApplicationAutoMapperProfile : Profile
{
    public SiteApplicationAutoMapperProfile()
    {
        CreateMap<ApplicationClients, ApplicationClientsDto>();
        CreateMap<ApplicationClientsConfig, ApplicationClientsConfigDto>();
        CreateMap<MysteryCodes, MysteryCodesDto>();
        CreateMap<MysteryCodes, MysteryCodesCreateResponseDto>();
    }
}
