/*
 * Domain service for login-provider records: it finds a record by client, openId and unionId
 * together or by unionId alone, and it builds new records with ABP-generated IDs.
 */
using System;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Site.User.Manager;

public class UserLoginProvidersManager : DomainService
{
    private readonly IUserLoginProvidersRepository _userLoginProvidersRepository;

    public UserLoginProvidersManager(IUserLoginProvidersRepository userLoginProvidersRepository)
    {
        _userLoginProvidersRepository = userLoginProvidersRepository;
    }

    public Task<UserLoginProviders?> SelectAsync(Guid applicationClientId, string openId, string? unionId)
    {
        // All three values must match, so the same openId under another client or unionId is a
        // separate record.
        return _userLoginProvidersRepository.FindAsync(s => s.ApplicationClientId == applicationClientId && s.OpenId == openId && s.UnionId == unionId);
    }

    public Task<UserLoginProviders?> SelectAsync(string? unionId)
    {
        // A null or empty unionId returns null without a query, so blank union IDs never match
        // each other.
        if (string.IsNullOrEmpty(unionId))
        {
            return Task.FromResult<UserLoginProviders?>(null);
        }
        return _userLoginProvidersRepository.FindAsync(s => s.UnionId == unionId);
    }

    public Task<UserLoginProviders> CreateAsync(Guid userId, Guid applicationClientId, string openId, string? unionId, LoginProviderStatus status)
    {
        // Only constructs the entity; the caller must insert it.
        return Task.FromResult(new UserLoginProviders(GuidGenerator.Create(), userId, applicationClientId, openId, unionId, status));
    }
}
