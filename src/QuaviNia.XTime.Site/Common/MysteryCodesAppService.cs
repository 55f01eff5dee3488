/*
 * Looks up the signed-in user's unexpired User-type mystery code and maps it to MysteryCodesDto,
 * or returns null.
 */
using System;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Common;

public class MysteryCodesAppService : ApplicationService, IMysteryCodesAppService
{
    private readonly IMysteryCodesRepository _mysteryCodesRepository;

    public MysteryCodesAppService(IMysteryCodesRepository mysteryCodesRepository)
    {
        _mysteryCodesRepository = mysteryCodesRepository;
    }

    public async Task<MysteryCodesDto?> GetCurrentUserCodeAsync()
    {
        var userId = CurrentUser.Id;
        // Uses server local time; a code counts as expired once now reaches ExpirationDate,
        // because the filter requires ExpirationDate to be strictly later.
        var now = DateTime.Now;
        // An anonymous caller gets null without a query.
        var mysteryCode = userId == null ? null : await _mysteryCodesRepository.FindAsync(
            s => s.UserId == userId && s.Type == MysteryCodeType.User && s.ExpirationDate > now).ConfigureAwait(false);
        return mysteryCode == null ? null : ObjectMapper.Map<MysteryCodes, MysteryCodesDto>(mysteryCode);
    }
}
