/*
 * Declares the repository contract for UserLoginProviders keyed by Guid, and an EF Core
 * implementation that gets its DbContext from the injected provider and adds no queries.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.User;

public interface IUserLoginProvidersRepository : IRepository<UserLoginProviders, Guid>
{
}

public class UserLoginProvidersRepository : EfCoreRepository<DbContext, UserLoginProviders, Guid>, IUserLoginProvidersRepository
{
    public UserLoginProvidersRepository(IDbContextProvider<DbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
