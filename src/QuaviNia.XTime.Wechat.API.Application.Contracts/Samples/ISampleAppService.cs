/*
 * Sample contract with one plain getter and one authorized getter, both returning SampleDto.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.Samples;

public interface ISampleAppService : IApplicationService
{
    Task<SampleDto> GetAsync();

    Task<SampleDto> GetAuthorizedAsync();
}
