/*
 * Admin contract that creates a mystery code for a user and returns its ID and code.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Common;

public interface IMysteryCodesAdminAppService : IApplicationService
{
    Task<MysteryCodesCreateResponseDto> InsertAsync(MysteryCodesCreateDto input);
}
