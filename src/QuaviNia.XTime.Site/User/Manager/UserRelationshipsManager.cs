/*
 * Links a new user to whoever invited them: it resolves the inviter's User-type mystery code to
 * its owner and saves a relationship between the two.
 */
using System;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using QuaviNia.XTime.Site.Enum.User;
using QuaviNia.XTime.Site.Exceptions;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Site.User.Manager;

public class UserRelationshipsManager : DomainService
{
    private readonly IUserRelationshipsRepository _userRelationshipsRepository;
    private readonly IMysteryCodesRepository _mysteryCodesRepository;

    public UserRelationshipsManager(IUserRelationshipsRepository userRelationshipsRepository, IMysteryCodesRepository mysteryCodesRepository)
    {
        _userRelationshipsRepository = userRelationshipsRepository;
        _mysteryCodesRepository = mysteryCodesRepository;
    }

    public async Task<UserRelationships> CreateAsync(Guid userId, string inviter, UserRelationshipStatus status)
    {
        // inviter is a code string, not a user ID; an unknown code throws
        // DataNotExistsErrorException, and nothing is written.
        var inviterCode = await _mysteryCodesRepository.FindAsync(s => s.Code == inviter && s.Type == MysteryCodeType.User).ConfigureAwait(false)
            ?? throw new DataNotExistsErrorException("inviter");
        // The code owner's UserId becomes InviterUserId; the code itself is not stored.
        var relationship = new UserRelationships(GuidGenerator.Create(), userId, inviterCode.UserId, status);
        // autoSave true writes the row immediately, and the saved entity is returned.
        return await _userRelationshipsRepository.InsertAsync(relationship, true).ConfigureAwait(false);
    }
}
