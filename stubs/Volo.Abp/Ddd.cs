// Stand-in for ABP's DDD layer (Volo.Abp.Ddd.*, Volo.Abp.EntityFrameworkCore): application and domain
// services, the current user from the `sub` claim, entities, and repositories over the registered DbContext.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

namespace Volo.Abp
{
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message) : base(message)
        {
        }
    }
}

namespace Volo.Abp.Uow
{
    /// <summary>
    /// This stub attribute has no effect, whereas in ABP the attribute makes the method run inside
    /// a unit of work.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class UnitOfWorkAttribute : Attribute
    {
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    public class CurrentUser : ICurrentUser, ITransientDependency
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public CurrentUser(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public Guid? Id => Guid.TryParse(_httpContextAccessor.HttpContext?.User.FindFirst("sub")?.Value, out var id) ? id : null;
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
    }

    public class CurrentTenant : ICurrentTenant, ITransientDependency
    {
        /// <summary>
        /// This stub always returns null, so every caller sees the host side; ABP instead resolves
        /// the current tenant from the request.
        /// </summary>
        public Guid? Id => null;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ITransientDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IServiceProvider LazyServiceProvider { get; set; } = default!;

        protected Type? LocalizationResource { get; set; }

        protected Type? ObjectMapperContext { get; set; }

        protected ICurrentUser CurrentUser => LazyServiceProvider.GetRequiredService<ICurrentUser>();

        protected ICurrentTenant CurrentTenant => LazyServiceProvider.GetRequiredService<ICurrentTenant>();

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.GetRequiredService<IGuidGenerator>();

        protected IObjectMapper ObjectMapper => LazyServiceProvider.GetRequiredService<IObjectMapper>();
    }
}

namespace Volo.Abp.Domain.Services
{
    public abstract class DomainService : ITransientDependency
    {
        public IServiceProvider LazyServiceProvider { get; set; } = default!;

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.GetRequiredService<IGuidGenerator>();
    }
}

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public TKey Id { get; protected set; } = default!;
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<TEntity?> FindAsync(TKey id);

        Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate);

        Task<List<TEntity>> GetListAsync();

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        Task<TDbContext> GetDbContextAsync();
    }

    public class DbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : DbContext
    {
        private readonly TDbContext _dbContext;

        public DbContextProvider(TDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<TDbContext> GetDbContextAsync() => Task.FromResult(_dbContext);
    }

    public class AbpEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddTransient(typeof(IDbContextProvider<>), typeof(DbContextProvider<>));
        }
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : Entity<TKey>
    {
        private readonly IDbContextProvider<TDbContext> _dbContextProvider;

        public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider)
        {
            _dbContextProvider = dbContextProvider;
        }

        protected Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();

        public async Task<TEntity?> FindAsync(TKey id) => await (await GetDbContextAsync().ConfigureAwait(false)).Set<TEntity>().FindAsync(id).ConfigureAwait(false);

        public async Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate) => await (await GetDbContextAsync().ConfigureAwait(false)).Set<TEntity>().FirstOrDefaultAsync(predicate).ConfigureAwait(false);

        public async Task<List<TEntity>> GetListAsync() => await (await GetDbContextAsync().ConfigureAwait(false)).Set<TEntity>().ToListAsync().ConfigureAwait(false);

        /// <summary>
        /// In this stub, when autoSave is false the entity is only tracked, and it is stored only
        /// if some later code calls SaveChangesAsync on the same DbContext. ABP instead saves
        /// pending changes when the surrounding unit of work completes.
        /// </summary>
        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            var dbContext = await GetDbContextAsync().ConfigureAwait(false);
            dbContext.Add(entity);
            if (autoSave)
            {
                await dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
            return entity;
        }
    }
}
