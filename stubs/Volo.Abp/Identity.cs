// Stand-in for ABP's Identity module (Volo.Abp.Identity.*): users with roles and extra properties,
// roles, the user manager and the role repository, and their EF Core mapping.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Domain.Services;
using Volo.Abp.EntityFrameworkCore;

namespace Volo.Abp.Identity
{
    public class IdentityUser : Entity<Guid>
    {
        protected IdentityUser()
        {
        }

        public IdentityUser(Guid id, string userName, string email, Guid? tenantId = null) : base(id)
        {
            UserName = userName;
            Email = email;
            TenantId = tenantId;
        }

        public Guid? TenantId { get; protected set; }

        public string UserName { get; protected set; } = default!;

        public string Email { get; protected set; } = default!;

        public string? Name { get; set; }

        public Dictionary<string, object?> ExtraProperties { get; protected set; } = new();

        public List<IdentityUserRole> Roles { get; protected set; } = new();

        public void AddRole(Guid roleId)
        {
            Roles.Add(new IdentityUserRole(Id, roleId));
        }
    }

    public class IdentityUserRole
    {
        public IdentityUserRole(Guid userId, Guid roleId)
        {
            UserId = userId;
            RoleId = roleId;
        }

        public Guid UserId { get; protected set; }

        public Guid RoleId { get; protected set; }
    }

    public class IdentityRole : Entity<Guid>
    {
        protected IdentityRole()
        {
        }

        public IdentityRole(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; protected set; } = default!;

        public bool IsDefault { get; set; }

        public bool IsPublic { get; set; }
    }

    public interface IIdentityRoleRepository : IRepository<IdentityRole, Guid>
    {
    }

    public class EfCoreIdentityRoleRepository : EfCoreRepository<DbContext, IdentityRole, Guid>, IIdentityRoleRepository
    {
        public EfCoreIdentityRoleRepository(IDbContextProvider<DbContext> dbContextProvider) : base(dbContextProvider)
        {
        }
    }

    public class IdentityUserManager : DomainService
    {
        private DbSet<IdentityUser> Users => LazyServiceProvider.GetRequiredService<DbContext>().Set<IdentityUser>();

        /// <summary>
        /// This stub returns null for an unknown id, while ABP's user manager throws an
        /// entity-not-found exception.
        /// </summary>
        public Task<IdentityUser?> GetByIdAsync(Guid id)
        {
            return Users.Include(u => u.Roles).FirstOrDefaultAsync(u => u.Id == id);
        }

        /// <summary>
        /// In this stub the only check is for a duplicate user name, and the user is saved at once.
        /// ABP's manager also runs the configured user validators, such as the email rules.
        /// </summary>
        public async Task<IdentityResult> CreateAsync(IdentityUser user)
        {
            if (await Users.AnyAsync(u => u.UserName == user.UserName).ConfigureAwait(false))
            {
                return IdentityResult.Failed(new IdentityError { Code = "DuplicateUserName", Description = $"用户名{user.UserName}已存在" });
            }
            Users.Add(user);
            await LazyServiceProvider.GetRequiredService<DbContext>().SaveChangesAsync().ConfigureAwait(false);
            return IdentityResult.Success;
        }
    }

    public static class IdentityModelBuilderExtensions
    {
        public static void ConfigureIdentity(this ModelBuilder builder)
        {
            builder.Entity<IdentityUser>(b =>
            {
                b.ToTable("AbpUsers");
                b.Property(u => u.ExtraProperties).HasConversion(
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                    v => JsonSerializer.Deserialize<Dictionary<string, object?>>(v, (JsonSerializerOptions?)null)!);
                b.HasMany(u => u.Roles).WithOne().HasForeignKey(r => r.UserId);
            });
            builder.Entity<IdentityUserRole>(b =>
            {
                b.ToTable("AbpUserRoles");
                b.HasKey(r => new { r.UserId, r.RoleId });
            });
            builder.Entity<IdentityRole>().ToTable("AbpRoles");
        }
    }
}
