/*
 * Serves admin reads of one application client: it fetches the client by ID through the repository
 * and maps it with ABP's ObjectMapper, using the maps in SiteApplicationAutoMapperProfile.
 */
using System;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Application.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Application;

public class ApplicationClientsAdminAppService : ApplicationService, IApplicationClientsAdminAppService
{
    private readonly IApplicationClientsRepository _applicationClientsRepository;

    public ApplicationClientsAdminAppService(IApplicationClientsRepository applicationClientsRepository)
    {
        _applicationClientsRepository = applicationClientsRepository;
    }

    public async Task<ApplicationClientsDto?> GetAsync(Guid id)
    {
        var applicationClient = await _applicationClientsRepository.FindAsync(id).ConfigureAwait(false);
        // An unknown ID yields null instead of throwing, and a null Config maps to a null nested
        // DTO.
        return applicationClient == null ? null : ObjectMapper.Map<ApplicationClients, ApplicationClientsDto>(applicationClient);
    }
}
