using System;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.Application;

public interface IApplicationClientsRepository : IRepository<ApplicationClients, Guid>
{
}

public class ApplicationClientsRepository : EfCoreRepository<ApplicationClients, Guid>, IApplicationClientsRepository
{
}
