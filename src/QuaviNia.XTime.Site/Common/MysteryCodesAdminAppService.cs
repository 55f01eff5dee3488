/*
 * Creates a mystery code for a user: it draws random eight-character codes until one is unused,
 * saves the entity at once, and maps it to the returned ID and code.
 */
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Common;

public class MysteryCodesAdminAppService : ApplicationService, IMysteryCodesAdminAppService
{
    private readonly IMysteryCodesRepository _mysteryCodesRepository;

    public MysteryCodesAdminAppService(IMysteryCodesRepository mysteryCodesRepository)
    {
        _mysteryCodesRepository = mysteryCodesRepository;
    }

    public async Task<MysteryCodesCreateResponseDto> InsertAsync(MysteryCodesCreateDto input)
    {
        string code;
        // A collision just loops again; 55 characters over 8 places give about 8.4e13 codes, and
        // the unique index on Code rejects a duplicate saved between the check and the insert.
        do
        {
            code = RandomHelper.RandomStr(8, true);
        }
        while (await _mysteryCodesRepository.FindAsync(s => s.Code == code).ConfigureAwait(false) != null);
        var mysteryCode = new MysteryCodes(GuidGenerator.Create(), code, input.Type, input.UserId, input.ExpirationDate);
        // autoSave true saves at once, so a failure surfaces here, before the response is mapped.
        await _mysteryCodesRepository.InsertAsync(mysteryCode, true).ConfigureAwait(false);
        return ObjectMapper.Map<MysteryCodes, MysteryCodesCreateResponseDto>(mysteryCode);
    }
}
