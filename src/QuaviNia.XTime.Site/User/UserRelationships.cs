/*
 * Records that one user was invited by another, with a status; only the constructor sets values,
 * because the setters are protected.
 */
using System;
using QuaviNia.XTime.Site.Enum.User;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.User;

public class UserRelationships : Entity<Guid>
{
    protected UserRelationships()
    {
    }

    public UserRelationships(Guid id, Guid userId, Guid inviterUserId, UserRelationshipStatus status) : base(id)
    {
        UserId = userId;
        InviterUserId = inviterUserId;
        Status = status;
    }

    public Guid UserId { get; protected set; }

    public Guid InviterUserId { get; protected set; }

    public UserRelationshipStatus Status { get; protected set; }
}
