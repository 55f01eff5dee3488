/*
 * Declares the repository contract for UserRelationships keyed by Guid, and an EF Core
 * implementation that gets its DbContext from the injected provider and adds nothing more.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.User;

public interface IUserRelationshipsRepository : IRepository<UserRelationships, Guid>
{
}

public class UserRelationshipsRepository : EfCoreRepository<DbContext, UserRelationships, Guid>, IUserRelationshipsRepository
{
    public UserRelationshipsRepository(IDbContextProvider<DbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
