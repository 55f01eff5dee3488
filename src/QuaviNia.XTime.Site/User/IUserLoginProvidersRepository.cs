using System;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.User;

public interface IUserLoginProvidersRepository : IRepository<UserLoginProviders, Guid>
{
}

public class UserLoginProvidersRepository : EfCoreRepository<UserLoginProviders, Guid>, IUserLoginProvidersRepository
{
}
