/*
 * Links a user to an external login under one application client by openId and optional unionId;
 * only the public constructor sets values, because the setters are protected, and the
 * parameterless constructor is left for EF Core.
 */
using System;
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.User;

public class UserLoginProviders : Entity<Guid>
{
    protected UserLoginProviders()
    {
    }

    public UserLoginProviders(Guid id, Guid userId, Guid applicationClientId, string openId, string? unionId, LoginProviderStatus status) : base(id)
    {
        UserId = userId;
        ApplicationClientId = applicationClientId;
        OpenId = openId;
        UnionId = unionId;
        Status = status;
    }

    public Guid UserId { get; protected set; }

    public Guid ApplicationClientId { get; protected set; }

    public string OpenId { get; protected set; } = default!;

    public string? UnionId { get; protected set; }

    public LoginProviderStatus Status { get; protected set; }
}
