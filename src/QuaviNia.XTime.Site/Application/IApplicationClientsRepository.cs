/*
 * Declares the repository contract for ApplicationClients entities keyed by Guid, and an EF Core
 * implementation that gets its DbContext from the injected provider and adds no queries of its
 * own.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.Application;

public interface IApplicationClientsRepository : IRepository<ApplicationClients, Guid>
{
}

public class ApplicationClientsRepository : EfCoreRepository<DbContext, ApplicationClients, Guid>, IApplicationClientsRepository
{
    public ApplicationClientsRepository(IDbContextProvider<DbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
