using System;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.User;

public interface IUserRelationshipsRepository : IRepository<UserRelationships, Guid>
{
}

public class UserRelationshipsRepository : EfCoreRepository<UserRelationships, Guid>, IUserRelationshipsRepository
{
}
