/*
 * Sample service whose two methods both return the fixed value 42. Only the second method requires
 * an authenticated caller, through the Authorize attribute.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Wechat.API.Samples;

public class SampleAppService : APIAppService, ISampleAppService
{
    public Task<SampleDto> GetAsync()
    {
        return Task.FromResult(
            new SampleDto
            {
                Value = 42
            }
        );
    }

    [Authorize]
    public Task<SampleDto> GetAuthorizedAsync()
    {
        return Task.FromResult(
            new SampleDto
            {
                Value = 42
            }
        );
    }
}
