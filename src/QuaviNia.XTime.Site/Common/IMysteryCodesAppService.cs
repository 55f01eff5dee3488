/*
 * User contract that returns the caller's current mystery code, or null if there is none.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Common;

public interface IMysteryCodesAppService : IApplicationService
{
    Task<MysteryCodesDto?> GetCurrentUserCodeAsync();
}
